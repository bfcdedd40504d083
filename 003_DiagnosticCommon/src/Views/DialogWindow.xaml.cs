/*
 * A WPF window that can serve as a Prism dialog window, with its shown content swapped through
 * CustomContent. It drags itself when the mouse moves with the left button held, and eight thumbs
 * resize it; custom buttons minimise, maximise or restore, and close it. Every IDialogWindow
 * member is implemented explicitly and forwards to the Window's own member or event. Each window
 * state change runs ResizeBorder, which hides the thumbs and adds a margin while maximised and
 * shows them again otherwise.
 */
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.Views.Abstract;
using Prism.Services.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Diagnostic.Common.Views
{
    /// <summary>
    /// Логика взаимодействия для DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window, IDialogWindow, IDialogCustomContent
    {
        /// <summary>
        /// Plain storage: nothing in this class reads or writes it.
        /// </summary>
        public IDialogResult Result { get; set; }

        /// <summary>
        /// Forwards to the WindowContent control, so setting it replaces what the window shows.
        /// </summary>
        public object CustomContent
        {
            get => WindowContent.Content;
            set => WindowContent.Content = value;
        }

        #region Методы
        public DialogWindow()
        {
            InitializeComponent();
            // Caps the height at the height a maximised window has on the primary screen.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // Only later state changes run ResizeBorder; until then the thumbs and margin keep
            // their XAML values.
            StateChanged += MainView_StateChanged;
            System.Diagnostics.Process.GetCurrentProcess().MinWorkingSet = System.Diagnostics.Process.GetCurrentProcess().MinWorkingSet;
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so this check must stay before it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A maximised window is restored before dragging and moved so the cursor sits over
                // its horizontal middle, 10 below the top. For example, Left 0, cursor X 800 and
                // ActualWidth 600 give Left 0 + 800 - 300 = 500.
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                    Point current = e.GetPosition(null);
                    Left = Left + current.X - ActualWidth / 2;
                    Top = current.Y - 10;
                }
                DragMove();
            }
        }

        /// <summary>
        /// Every thumb handler returns early unless SizeToContent is Manual, so a window sized to
        /// its content is not resized by the thumbs.
        /// </summary>
        private void ThumbBottomRightCorner_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            // The right and bottom edges add the drag delta directly. A drag that would bring the
            // size to 10 or below is dropped for that axis, not clamped: Width 15 with delta -8
            // gives 7, so Width stays 15.
            if (Width + e.HorizontalChange > 10)
            {
                Width += e.HorizontalChange;
            }
            if (Height + e.VerticalChange > 10)
            {
                Height += e.VerticalChange;
            }
        }

        private void ThumbTopRightCorner_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            if (Width + e.HorizontalChange > 10)
            {
                Width += e.HorizontalChange;
            }
            // The top edge moves Top and changes Height by the opposite amount, so the bottom edge
            // stays put. For example, Top 100 and Height 400 dragged by -20 give Top 80 and Height
            // 420, and the bottom stays at 500. The check is on Top and on Height, so the top
            // edge is kept more than 10 from the screen origin and the height stays above 10.
            if (Top + e.VerticalChange > 10 && Height - e.VerticalChange > 10)
            {
                Top += e.VerticalChange;
                Height -= e.VerticalChange;
            }
        }

        private void ThumbTopLeftCorner_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            // The left edge mirrors the top-edge rule on the horizontal axis, so the right edge
            // stays put. For example, Left 50 and Width 300 dragged by 30 give Left 80 and Width
            // 270, and the right edge stays at 350.
            if (Left + e.HorizontalChange > 10 && Width - e.HorizontalChange > 10)
            {
                Left += e.HorizontalChange;
                Width -= e.HorizontalChange;
            }
            if (Top + e.VerticalChange > 10 && Height - e.VerticalChange > 10)
            {
                Top += e.VerticalChange;
                Height -= e.VerticalChange;
            }
        }

        private void ThumbBottomLeftCorner_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            if (Left + e.HorizontalChange > 10 && Width - e.HorizontalChange > 10)
            {
                Left += e.HorizontalChange;
                Width -= e.HorizontalChange;
            }
            if (Height + e.VerticalChange > 10)
            {
                Height += e.VerticalChange;
            }
        }

        /// <summary>
        /// The single-edge thumbs apply the corner rules to one axis only.
        /// </summary>
        private void ThumbRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            if (Width + e.HorizontalChange > 10)
            {
                Width += e.HorizontalChange;
            }
        }

        private void ThumbLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            if (Left + e.HorizontalChange > 10 && Width - e.HorizontalChange > 10)
            {
                Left += e.HorizontalChange;
                Width -= e.HorizontalChange;
            }
        }

        private void ThumbBottom_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            if (Height + e.VerticalChange > 10)
            {
                Height += e.VerticalChange;
            }
        }

        private void ThumbTop_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SizeToContent != SizeToContent.Manual) return;
            if (Top + e.VerticalChange > 10 && Height - e.VerticalChange > 10)
            {
                Top += e.VerticalChange;
                Height -= e.VerticalChange;
            }
        }

        private void btn_Minimize_Click(object sender, RoutedEventArgs e) =>
            WindowState = WindowState.Minimized;

        /// <summary>
        /// Toggles between Maximized and Normal; from Minimized it maximises.
        /// </summary>
        private void btn_Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Every state change runs this handler, whether it comes from the buttons, the drag
        /// restore or the system.
        /// </summary>
        private void MainView_StateChanged(object sender, EventArgs e) => ResizeBorder();

        private void btn_Close_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Hidden, not Collapsed, keeps the thumbs' layout space, so the content does not shift
        /// when they disappear.
        /// </summary>
        private void ResizeBorder()
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowRoot.Margin = new Thickness(10);
                ThumbBottom.Visibility = Visibility.Hidden;
                ThumbLeft.Visibility = Visibility.Hidden;
                ThumbTop.Visibility = Visibility.Hidden;
                ThumbRight.Visibility = Visibility.Hidden;
                ThumbTopLeftCorner.Visibility = Visibility.Hidden;
                ThumbTopRightCorner.Visibility = Visibility.Hidden;
                ThumbBottomLeftCorner.Visibility = Visibility.Hidden;
                ThumbBottomRightCorner.Visibility = Visibility.Hidden;

            }
            else
            {
                WindowRoot.Margin = new Thickness(0);
                ThumbBottom.Visibility = Visibility.Visible;
                ThumbLeft.Visibility = Visibility.Visible;
                ThumbTop.Visibility = Visibility.Visible;
                ThumbRight.Visibility = Visibility.Visible;
                ThumbTopLeftCorner.Visibility = Visibility.Visible;
                ThumbTopRightCorner.Visibility = Visibility.Visible;
                ThumbBottomLeftCorner.Visibility = Visibility.Visible;
                ThumbBottomRightCorner.Visibility = Visibility.Visible;

            }
        }


        #endregion

        #region Реализация IDialogWindow
        /// <summary>
        /// Explicit implementation keeps these members off the public surface of DialogWindow; each
        /// one calls the matching Window member.
        /// </summary>
        void IDialogWindow.Close()
        {
            Close();
        }

        Window IDialogWindow.Owner { get => Owner; set => Owner = value; }

        void IDialogWindow.Show()
        {
            Show();
        }

        bool? IDialogWindow.ShowDialog()
        {
            // Returns Window.ShowDialog's nullable result unchanged.
            return ShowDialog();
        }

        object IDialogWindow.DataContext { get => DataContext; set => DataContext = value; }
        /// <summary>
        /// The event accessors pass handlers straight to the Window's events, so a handler added or
        /// removed through IDialogWindow is attached to or detached from the real window event.
        /// </summary>
        event RoutedEventHandler IDialogWindow.Loaded
        {
            add
            {
                Loaded += value;
            }

            remove
            {
                Loaded -= value;
            }
        }
        event EventHandler IDialogWindow.Closed
        {
            add
            {
                Closed += value;
            }

            remove
            {
                Closed -= value;
            }
        }
        event System.ComponentModel.CancelEventHandler IDialogWindow.Closing
        {
            add
            {
                Closing += value;
            }

            remove
            {
                Closing -= value;
            }
        }

        /// <summary>
        /// Passes through to the Window's Style, so a style set through the interface applies to
        /// this window.
        /// </summary>
        Style IDialogWindow.Style { get => Style; set => Style = value; }
        #endregion
    }
}
