/*
 * Startup splash logic. ElementLoaded builds an UpdateVersion with a 2000 ms minimum show time and
 * starts a version check. When the check reports completion, it runs the supplied close action on
 * the UI thread.
 */
using System;
using EvmeRen.MVVM;

namespace FenreNex.Version
{
    public class LoadingViewModel : ViewModelBase
    {
        private const string TAG = "LoadingWindow";

        public Action ElementLoaded;
        /// <summary>
        /// 最小显示时间为2000毫秒
        /// </summary>
        const int MINIMUM_SHOW_TIME_MS = 2000;

        public LoadingViewModel(Action _closeAction)
        {
            // Only stored here. The window decides when and on which thread to run it.
            ElementLoaded = () =>
            {
                UpdateVersion updateVersion = new UpdateVersion(TAG, MINIMUM_SHOW_TIME_MS);
                updateVersion.UpdateCompleteEvent += (object o, VersionEventArgs e) =>
                  {
                      System.Windows.Application.Current.Dispatcher.Invoke(() =>
                      {
                          _closeAction();
                      });
                  };
                updateVersion.CheckClientVersion(true);
            };
        }
    }
}
