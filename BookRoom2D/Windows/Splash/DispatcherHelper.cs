using System.Windows.Threading;

namespace BookRoomLib.Windows.Splash
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Lets the dispatcher process what is queued above Background priority (layout, render,
        /// input), so windows repaint in the middle of a long step on the UI thread.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
