/*
 * Exposes App.Config flags as bindable properties: each getter reads the config directly, and each
 * setter writes the value back and raises PropertyChanged. SupportCmpUpdate and CombineSubChips
 * invert the stored negative flags. Some setters also call ChangeTitleAction so a listener can
 * refresh a title. ButtonCommand resets the config and re-applies every property so bound controls
 * refresh. Nothing is persisted until SaveData is called.
 */
using System;
using System.Collections.Generic;
using EvmeRen.MVVM;

namespace FenreNex.Main
{
    public class SetttingViewModel : ViewModelBase
    {
        public bool Beta
        {
            get { return App.Config.isBeta; }
            set
            {
                App.Config.isBeta = value;
                // Beta, HomeUrl, Debug and CombineSubChips notify ChangeTitleAction; the null
                // check lets the view model work when no action is assigned.
                ChangeTitleAction?.Invoke();
                RaisePropertyChanged(nameof(Beta));
            }
        }
        public string HomeUrl
        {
            get { return App.Config.homeUrl; }
            set
            {
                App.Config.homeUrl = value;
                ChangeTitleAction?.Invoke();
                RaisePropertyChanged(nameof(HomeUrl));
            }
        }
        public bool SupportCmpUpdate
        {
            // Inverted view of ignoreCmpUpdate: setting true stores false, and setting false
            // stores true.
            get { return !App.Config.ignoreCmpUpdate; }
            set
            {
                App.Config.ignoreCmpUpdate = !value;
                RaisePropertyChanged(nameof(SupportCmpUpdate));
            }
        }
        public bool SkipLoading
        {
            get { return App.Config.skipLoading; }
            set
            {
                App.Config.skipLoading = value;
                RaisePropertyChanged(nameof(SkipLoading));
            }
        }
        public bool IgnoreMissPage
        {
            get { return App.Config.ignoreMissPage; }
            set
            {
                App.Config.ignoreMissPage = value;
                RaisePropertyChanged(nameof(IgnoreMissPage));
            }
        }
        public bool SupportHandWrite
        {
            get { return App.Config.supportHandWrite; }
            set
            {
                App.Config.supportHandWrite = value;
                RaisePropertyChanged(nameof(SupportHandWrite));
            }
        }
        public bool SkipUpload
        {
            get { return App.Config.skipUpload; }
            set
            {
                App.Config.skipUpload = value;
                RaisePropertyChanged(nameof(SkipUpload));
            }
        }
        public bool Debug
        {
            get { return App.Config.debug; }
            set
            {
                App.Config.debug = value;
                ChangeTitleAction?.Invoke();
                RaisePropertyChanged(nameof(Debug));
            }
        }
        public bool CombineSubChips
        {
            // Same inversion as SupportCmpUpdate, over notCombineSubChips.
            get { return !App.Config.notCombineSubChips; }
            set
            {
                App.Config.notCombineSubChips = !value;
                ChangeTitleAction?.Invoke();
                RaisePropertyChanged(nameof(CombineSubChips));
            }
        }
        /// <summary>
        /// Fixed list of addresses, built once in the constructor; HomeUrl's setter accepts any
        /// string, not only these.
        /// </summary>
        public List<string> HomeUriList { get; set; }
        public Action ChangeTitleAction { get; set; }
        public RelayCommand<string> ButtonCommand { get; set; }
        public SetttingViewModel()
        {
            HomeUriList = new List<string>() {
                "https://portal.service.example",
                "http://www.grading.example",
                "http://test.grading.example" ,
                "http://test2.grading.example",
                "http://test3.grading.example" };
            // The command argument is ignored; any invocation resets everything.
            ButtonCommand = new RelayCommand<string>(s =>
            {
                App.Config.Reset();
                resetBindingProperties();
            });
        }
        /// <summary>
        /// Assigning each property its own freshly reset value goes through the setters, which
        /// write the same value back and raise PropertyChanged, so the view shows the defaults; the
        /// inverted pairs negate twice and store the original flag.
        /// </summary>
        void resetBindingProperties()
        {
            Beta = App.Config.isBeta;
            HomeUrl = App.Config.homeUrl;
            SupportCmpUpdate = !App.Config.ignoreCmpUpdate;
            SkipLoading = App.Config.skipLoading;
            IgnoreMissPage = App.Config.ignoreMissPage;
            SupportHandWrite = App.Config.supportHandWrite;
            SkipUpload = App.Config.skipUpload;
            Debug = App.Config.debug;
            CombineSubChips = !App.Config.notCombineSubChips;
        }
        internal void SaveData()
        {
            // Persists the in-memory config; AdminSettingWindow calls this when it closes.
            App.Config.Save();
        }
    }
}
