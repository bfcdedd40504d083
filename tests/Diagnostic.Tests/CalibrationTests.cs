using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Services.Abstract;
using DynamicData;
using DiagnosticGui.Controller;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Menu;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The calibration and meter set-up pages against the simulated meter: field characterization
    /// and elbow correction files and their page controllers, the pipe configuration read (pick
    /// list cascade, two-digit year) and its access-level check. The application service and the
    /// detail view models that bind through RxApp name WPF types, so controllers and details are
    /// made without their constructors and given only what the steps tested use.
    /// </summary>
    public class CalibrationTests
    {
        private readonly SimulatedLink link = new SimulatedLink();

        /// <summary>
        /// The hand-off to the UI thread that the page controllers change their bound lists
        /// through (the dispatcher in the program); it counts the changes.
        /// </summary>
        private int listChanges;
        private Action<Action> OnUiThread => change => { listChanges++; change(); };

        public CalibrationTests()
        {
            link.Database.dbFieldChar = new Dictionary<string, DataField>();
            link.Database.dbElbow = new Dictionary<string, DataField>();
            link.Database.dbPickLists = new Dictionary<string, PickList>();
        }

        [Fact]
        public async Task FieldCharacterizationFileIsSavedLoadedAndReadOnActivation()
        {
            Register(link.Database.dbFieldChar, link.Add("calFieldCharactX", 176, 114, AttributeDataType.DATA_TYPE_F32, 4, "1.5"));
            Register(link.Database.dbFieldChar, link.Add("calFieldCharact", 176, 115, AttributeDataType.DATA_TYPE_F32, 4, "2.25"));
            var service = new RecordOperationsService(null, link.DataService, null, null);
            var file = SimulatedLink.TempFile("fieldchar.csv");

            Assert.True(service.ReadAttributesFromDeviceAndWriteToExportFile(file, false, true, FileTypeEnum.FIELDCHAR_EXPORT_FILE, true));
            var lines = File.ReadAllLines(file);
            Assert.Equal(new[] { "calfieldcharact", "calfieldcharactx" }, lines.Skip(2).Select(x => x.Split(',')[0]));

            File.WriteAllLines(file, lines.Take(2).Concat(new[] { "calfieldcharact,3.5", "calfieldcharactx,0.75" }));
            Assert.True(service.WriteAttributesFromFile(file));

            var details = Uninitialized<FieldCharacterizationDetailsViewModel>();
            var controller = Make<FieldCharacterizationController>(("dataService", link.DataService), ("details", details));
            await controller.Begin();
            Assert.True(details.IsActive);
            Assert.Equal(new[] { ("calfieldcharact", 3.5), ("calfieldcharactx", 0.75) },
                link.DataService.DeviceFiledCharSource.Items.Select(x => (x.Name, double.Parse(x.Value, System.Globalization.CultureInfo.InvariantCulture))));

            await controller.Cancel();
            Assert.False(details.IsActive);
        }

        [Fact]
        public async Task ElbowCorrectionIsReadWithTheDeviceChoicesAndSavedApartFromOtherAttributes()
        {
            Register(link.Database.dbElbow, link.Add("calElbowCorrection", 176, 106, AttributeDataType.DATA_TYPE_F32, 4, "0.5"));
            var type = link.Add("ElbowObstructionType", 48, 112, AttributeDataType.DATA_TYPE_UINT8, 1, "2");
            Register(link.Database.dbElbow, type);
            type.strPickList = "ElbowObstructionTypeList";
            link.Database.dbPickLists.Add("elbowobstructiontypelist", Pick("0:None", "1:Single Elbow", "2:Double Elbow"));
            var service = new RecordOperationsService(null, link.DataService, null, null);
            var file = SimulatedLink.TempFile("elbow.csv");

            Assert.True(service.ReadAttributesFromDeviceAndWriteToExportFile(file, false, true, FileTypeEnum.ELBOW_EXPORT_FILE, true));
            var rows = File.ReadAllLines(file).Skip(2).ToList();
            Assert.Equal(new[] { "calelbowcorrection", "elbowobstructiontype" }, rows.Select(x => x.Split(',')[0]));
            Assert.Equal("elbowobstructiontype,2", rows[1]);

            var details = Uninitialized<ElbowCorrectionDetailsViewModel>();
            details.ElbowObstructionType = new LabelPickInputViewModel(link.DataService) { AttributeName = "elbowobstructiontype" };
            details.ElbowObstructionDistance = new LabelPickInputViewModel(link.DataService) { AttributeName = "elbowobstructiondistance" };
            details.ElbowOrientation = new LabelPickInputViewModel(link.DataService) { AttributeName = "elboworientation" };
            var controller = Make<ElbowCorrectionController>(("dataService", link.DataService), ("details", details), ("onUiThread", OnUiThread));

            await controller.Begin();
            Assert.Equal(3, listChanges);
            Assert.Equal(new[] { "calelbowcorrection", "elbowobstructiontype" }, link.DataService.DeviceElbowItemsSource.Items.Select(x => x.Name));
            Assert.Equal(new[] { "None", "Single Elbow", "Double Elbow" }, details.ElbowObstructionType.Values.Select(x => x.ItemLabel));
            Assert.Equal(2, details.ElbowObstructionType.SelectedIndex);

            // A choice in the page's box is written at once (the box sets InputValue and hands the
            // selection to UpdateValueCommand, which reads the value back), and the next reading
            // selects what the meter then holds.
            var choice = details.ElbowObstructionType;
            choice.InputValue = choice.Values[1].ItemValue;
            choice.UpdateValueCommand.Execute(EventArgs.Empty);
            Assert.True(SpinWait.SpinUntil(() => choice.InputValue is float, 5000));
            await controller.Begin();
            Assert.Equal(1, details.ElbowObstructionType.SelectedIndex);
            Assert.False(details.ElbowReadingPending);
        }

        [Fact]
        public void MultipointReadFillsOneInputAndOneOutputRowPerTableIndex()
        {
            // The attribute list of a Sigma_8 (GetMultipointCalibrationAttributes); the meter holds
            // two table rows, the second without its gain.
            var attributes = new List<string> { "calvolt", "caloffset", "calgain", "calmeasuredtimesec", "calmeasuredpulses", "calactualflowgpm" };
            for (var index = 0; index < 2; index++)
            {
                for (var column = 0; column < attributes.Count; column++)
                {
                    if (index == 0 || column != 2)
                    {
                        link.Add(attributes[column] + index, 177, (byte) (10 * index + column + 1), AttributeDataType.DATA_TYPE_UINT16, 2, (10 * index + column).ToString());
                    }
                }
            }
            link.DataService.MultipointInputs.Add(new CalibrationItemInput { CalPoint = "old" });
            var service = new RecordOperationsService(null, link.DataService, null, null);

            Assert.Equal(2, typeof(RecordOperationsService).GetMethod("ReadMultipointTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { attributes }));

            var inputs = link.DataService.MultipointInputs.Items.Select(x => new CalibrationInputItemViewModel(x)).ToList();
            Assert.Equal(new (string, string, string, string)[] { ("0", "0", "1", "2"), ("1", "10", "11", null) }, inputs.Select(x => (x.CalPoint, x.CalVolt, x.CalOffset, x.CalGain)));
            var outputs = link.DataService.MultipointOutputs.Items.Select(x => new CalibrationOutputItemViewModelMPE(x)).ToList();
            Assert.Equal(new (string, string, string, string, string)[] { ("0", "3", "4", "5", null), ("1", "13", "14", "15", null) }, outputs.Select(x => (x.CalPoint, x.CalMeasuredTimeSec, x.CalMeasuredPulses, x.CalActualFlowGPM, x.CalActualTemp)));
        }

        [Fact]
        public async Task PipeConfigReadCascadesMaterialScheduleAndSizeAndDatesTheTwoDigitYear()
        {
            AddPick("pipeconfigtype", 1, "0", "PipeConfigTypeList", "0:Standard", "1:Custom");
            AddPick("pipestdmaterial", 2, "1", "PipeMaterialList", "0:Steel", "1:PVC");
            AddPick("PipestdSchedule", 3, "1", "PipeScheduleList", "0:Steel Sched 40", "1:PVC Sched 80");
            AddPick("Pipestdnominalsize", 4, "3", "NominalSizeList", "9:unused");
            link.Database.dbPickLists.Add("pvcsched80list", Pick("2:2 in", "3:3 in"));
            link.Add("FieldConfigTechName", 60, 5, AttributeDataType.DATA_TYPE_STRING, 16, "Tech A");
            link.Add("velocityTableNum", 60, 6, AttributeDataType.DATA_TYPE_UINT16, 2, "7");
            link.Add("LastConfigUpdateYear", 60, 7, AttributeDataType.DATA_TYPE_UINT8, 1, "26");
            link.Add("LastConfigUpdateMonth", 60, 8, AttributeDataType.DATA_TYPE_UINT8, 1, "3");
            link.Add("LastConfigUpdateDay", 60, 9, AttributeDataType.DATA_TYPE_UINT8, 1, "9");

            var details = new PipeConfigDetailsViewModel(link.DataService);
            var device = Uninitialized<DeviceDetailsViewModel>();
            var controller = Make<PipeConfigController>(("dataService", link.DataService), ("details", details), ("deviceDetails", device), ("onUiThread", OnUiThread));
            await controller.Begin();

            Assert.Equal(4, listChanges);
            Assert.True(details.IsStandardPipe);
            Assert.Equal(1, details.PipeMaterial.SelectedIndex);
            Assert.Equal(new[] { "2 in", "3 in" }, details.PipeSize.Values.Select(x => x.ItemLabel));
            Assert.Equal(1, details.PipeSize.SelectedIndex);
            Assert.Equal(("Tech A", "7"), (details.ConfigTechName, details.TableVelocityNum));
            Assert.Equal("3/9/2026", device.FieldConfigDate);
            Assert.False(details.PipeReadingPending);
            Assert.False(details.IsFirstLoadfromDevice);
        }

        [Fact]
        public async Task PipeConfigReloadIsRefusedBelowTechAccess()
        {
            var messages = DispatchProxy.Create<IUserMessageService, CallRecorder>();
            var records = DispatchProxy.Create<IRecordOperationsService, CallRecorder>();
            var page = Make<PipeConfigViewModel>(("accessLevelService", new AccessLevelService()), ("userMessageService", messages), ("recordOperationsService", records));

            await (Task) typeof(PipeConfigViewModel).GetMethod("OnReload", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);

            Assert.Equal(new[] { "ShowAccessLevelError" }, ((CallRecorder) (object) messages).Calls);
            Assert.Empty(((CallRecorder) (object) records).Calls);
        }

        public class CallRecorder : DispatchProxy
        {
            public List<string> Calls { get; } = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        private void AddPick(string name, byte attributeId, string value, string pickList, params string[] entries)
        {
            link.Add(name, 60, attributeId, AttributeDataType.DATA_TYPE_UINT8, 1, value).strPickList = pickList;
            link.Database.dbPickLists.Add(pickList.ToLower(), Pick(entries));
        }

        private static PickList Pick(params string[] entries)
        {
            var pickList = Uninitialized<PickList>();
            pickList.Values = entries.Select(x => x.Split(':')[0]).ToList();
            pickList.Descriptions = entries.Select(x => x.Split(':')[1]).ToList();
            return pickList;
        }

        private static void Register(Dictionary<string, DataField> list, DataField field) => list.Add(field.strNameLowercase, field);

        private static T Uninitialized<T>() => (T) RuntimeHelpers.GetUninitializedObject(typeof(T));

        private static T Make<T>(params (string Field, object Value)[] fields)
        {
            var instance = Uninitialized<T>();
            foreach (var (field, value) in fields)
            {
                typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, value);
            }
            return instance;
        }
    }
}
