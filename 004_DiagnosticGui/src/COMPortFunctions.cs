/*
 * Lists the serial ports on this machine in two forms: bare port names sorted as text, or extended
 * names that pair each port with the caption of the matching Plug and Play device found through
 * WMI. When simulation is active, the extended list is two fixed entries instead.
 * DisplayAndReturnExtendedCOMPorts builds the extended list, writes it to the log under a banner
 * with a timestamp and count, and returns it through its out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO.Ports;
using Diagnostic.Common.Logging;
using System.Management;
using Diagnostic.Common;

namespace DiagnosticGui
{
    static public class COMPortFunctions
    {
        static public string[] GetArray_String_OfBriefCOMPortNames()
        {
            string[] ports = SerialPort.GetPortNames();
            // String.Compare sorts as text, so "COM10" comes before "COM2".
            Array.Sort(ports, delegate (string x, string y)
             {
                 return String.Compare(x, y);
             }
            );
            return ports;
        }

        static public List<string> GetList_String_OfExtendedCOMPortNames()
        {
            string strFunctionName = MethodBase.GetCurrentMethod().Name;
            List<string> list = new List<string>();
            if (clsGlobals.IsSimulationActive)
            {
                list.Add(@"Communication Device Class ASF example (COM0)");
                list.Add(@"Communication Device Class ASF example (COM1)");
            }
            else
            {
                // Picks every device whose caption holds "(COM", for example "USB Serial Device
                // (COM3)".
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                {
                    var shortNames = SerialPort.GetPortNames().Distinct();

                    var ports = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString());

                    // Each port name is matched against captions by "(COM3)" with both brackets,
                    // so COM1 does not match COM10. A port with no matching caption gives "COM3: "
                    // with nothing after it, and the list keeps the order of GetPortNames, not
                    // sorted order.
                    list = shortNames
                        .Select(n => n + ": " + ports.FirstOrDefault(s => s.Contains("(" + n + ")")))
                        .ToList();
                }
            }
            return list;
        }

        static public void DisplayAndReturnExtendedCOMPorts(out List<string> lsComPorts)
        {
            string strFunctionName = MethodBase.GetCurrentMethod().Name;
            LogFile.LogInfo("");
            LogFile.LogInfo("");
            LogFile.LogInfo("********************************************************************************");
            LogFile.LogInfo("");

            lsComPorts = GetList_String_OfExtendedCOMPortNames();

            LogFile.LogInfo("    " + DateTime.Now.ToString() + "    " + lsComPorts.Count + " Available COM Ports: ");
            LogFile.LogInfo("");

            foreach (string port in lsComPorts)
            {
                LogFile.LogInfo("    " + port);
            }
            LogFile.LogInfo("");
        }

    }
}
