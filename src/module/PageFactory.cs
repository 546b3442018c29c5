/*
 * Serves as the single navigation point for the main window: each to... method puts one page
 * object into MainWindow.mainWindow.win_Frame, and the get... methods hand other code those same
 * objects so it can read or set their fields. All state sits in one lazily built instance reached
 * through getInstance, so every caller shares the same cached pages. The clear... methods drop a
 * cached page so the next to... call builds a fresh one. The getters that never create a page
 * return null until the matching to... method has run.
 */
using CALVATO.view;

namespace CALVATO.module
{
    /// <summary>
    /// Holds page instances and swaps them into the main window frame. Most pages are cached and
    /// reused; Play via toPlay(bool), UnionPlayList and UnionPlayListInfo are rebuilt on each
    /// navigation, but for the file page's return to UnionPlayListInfo.
    /// </summary>
    class PageFactory
    {
        /// <summary>
        /// Shared instance, built on the first getInstance call and kept for the life of the
        /// process.
        /// </summary>
        private static PageFactory instance;

        /// <summary>
        /// Each field stays null until its page is first needed; clearPlayLists, clearPlayListsInfo
        /// and clearVideo set theirs back to null.
        /// </summary>
        private Page_Login page_Login = null;
        private Page_Union page_union = null;
        private Page_Union_Edit page_unionEdit= null;
        private Page_Union_Look page_unionLook = null;
        private Page_Config page_config = null;
        private Page_Play page_Play = null;
        private Page_Play_Lists page_Play_Lists = null;
        private Page_Union_Play_List page_Union_Play_List = null;
        private Page_Play_Lists_Info page_Play_Lists_Info = null;
        private Page_Union_Play_List_Info page_Union_Play_List_Info = null;
        private Page_Video page_Video = null;
        private Page_Monitor_Upload page_Monitor_Upload = null;
        private Page_Sync_Video page_Sync_Video = null;

        public static PageFactory getInstance()
        {
            if(instance == null)
            {
                instance = new PageFactory();
            }
            return instance;
        }
        public void toLogin()
        {
            if (page_Login == null)
            {
                page_Login = new Page_Login();
            }
            // Assumes MainWindow.mainWindow is already set; navigating before the main window
            // exists fails.
            MainWindow.mainWindow.win_Frame.Content = page_Login;

        }
        public Page_Login getLoginPage()
        {
            return page_Login;
        }

        public void toConfig(bool fromMain)
        {
            if (page_config == null)
            {
                page_config = new Page_Config();
            }
            // Set on every call, cached page or not, so the page always carries the flag from the
            // latest navigation.
            page_config.fromMainWindow = fromMain;
            MainWindow.mainWindow.win_Frame.Content = page_config;
        }

        public Page_Play toPlay(bool fromMain)
        { 
            // Replaces any earlier Play page, so getPage_Play and the parameterless toPlay
            // afterwards refer to this new instance.
            page_Play = new Page_Play();
            page_Play.fromMainWindow = fromMain;

            MainWindow.mainWindow.win_Frame.Content = page_Play;
            return page_Play;
        }
        public Page_Play getPage_Play()
        {
            // Builds the page without showing it if none exists yet, leaving fromMainWindow at its
            // default.
            if (page_Play == null)
            {
                page_Play = new Page_Play();
            }
            return page_Play;
        }
        public void toPlay()
        {
            // Shows the last Play page again as it is, and does nothing if no Play page has been
            // made yet.
            if (page_Play != null)
            {
                MainWindow.mainWindow.win_Frame.Content = page_Play;
            }
        }

        public void toPlayLists()
        {
            if (page_Play_Lists == null)
            {
                page_Play_Lists = new Page_Play_Lists();
            }
            MainWindow.mainWindow.win_Frame.Content = page_Play_Lists;

        }

        public Page_Play_Lists getPlayLists()
        {
            if (page_Play_Lists == null)
            {
                page_Play_Lists = new Page_Play_Lists();
            }
            return page_Play_Lists;
        }
        public void toUnionPlayList()
        {

            // Built anew on each call, so getUnionPlayList returns the most recently shown page,
            // or null before the first call.
            page_Union_Play_List = new Page_Union_Play_List();

            MainWindow.mainWindow.win_Frame.Content = page_Union_Play_List;

        }

        public Page_Union_Play_List getUnionPlayList()
        {
            return page_Union_Play_List;
        }

        public void clearPlayLists()
        {
            // Only drops the reference: if this page is still in the frame, it stays on screen
            // until the next navigation.
            page_Play_Lists = null;
        }

        public void toPlayListsInfo()
        {
            if (page_Play_Lists_Info == null)
            {
                page_Play_Lists_Info = new Page_Play_Lists_Info();
            }
            MainWindow.mainWindow.win_Frame.Content = page_Play_Lists_Info;
        }
        public Page_Union_Play_List_Info toUnionPlayListInfo()
        {
            // Returned so the caller can fill the new page; backToUnionPlayListInfo later shows
            // this same object.
            page_Union_Play_List_Info = new Page_Union_Play_List_Info();

            MainWindow.mainWindow.win_Frame.Content = page_Union_Play_List_Info;
            return page_Union_Play_List_Info;
        }
        /// <summary>
        /// Shows the group list page that opened the file page again, as it is, so its Page_Loaded
        /// takes the files checked there.
        /// </summary>
        public void backToUnionPlayListInfo()
        {
            // If toUnionPlayListInfo has never run, the field is null and the frame is left empty.
            MainWindow.mainWindow.win_Frame.Content = page_Union_Play_List_Info;
        }
        public void clearPlayListsInfo()
        {
            page_Play_Lists_Info = null;
        }

        public void toVideo(bool isChoose, bool fromUnion = false)
        {
            // A page built for the single-unit pages serves no group page, and the other way round.
            if (page_Video == null || page_Video.fromUnion != fromUnion)
            {
                // Example: toVideo(true) builds a page with fromUnion false; toVideo(false, true)
                // then builds a new one; a further toVideo(true, true) reuses it, and
                // toVideo(true) builds again.
                page_Video = new Page_Video(fromUnion);
            }
            // Reset on every call, whether the page is new or reused.
            page_Video.isChooseVideo = isChoose;
            MainWindow.mainWindow.win_Frame.Content = page_Video;
        }
        public void clearVideo()
        {
            page_Video = null;
        }
        public Page_Video getVideoPage()
        {
            return page_Video;
        }

        public void toUnion()
        {
            if (page_union == null)
            {
                page_union = new Page_Union();
            }
            MainWindow.mainWindow.win_Frame.Content = page_union;

        }

        public void toUnionEdit()
        {
            if (page_unionEdit == null)
            {
                page_unionEdit= new Page_Union_Edit();
            }
            MainWindow.mainWindow.win_Frame.Content = page_unionEdit;
        }
        
        public void toUnionLook()
        {
            if(page_unionLook == null)
            {
                page_unionLook= new Page_Union_Look();
            }
            // Sets the shared needPassword flag in lib.SocketManage on every visit, before the
            // page is shown.
            lib.SocketManage.needPassword = true;
            MainWindow.mainWindow.win_Frame.Content = page_unionLook;
        }

        public void toMonitorUpload()
        {
            if(page_Monitor_Upload == null)
            {
                page_Monitor_Upload = new Page_Monitor_Upload();
            }
            MainWindow.mainWindow.win_Frame.Content = page_Monitor_Upload;
        }

        public void toSyncVideo()
        {
            if(page_Sync_Video== null)
            {
                page_Sync_Video= new Page_Sync_Video();
            }
            MainWindow.mainWindow.win_Frame.Content = page_Sync_Video;
        }
    }
}
