/*
 * Plays a PowerPoint file through Office interop. Load starts the application and opens the file
 * read-only without a window. It then applies one transition to all slides, hooks the show's begin
 * and end events, and runs the show. When the show starts, objApp_SlideShowBegin sizes and places
 * its window; when it ends, objApp_SlideShowEnd calls Close. Close leaves the show, restores the
 * assistant setting, closes each presentation, quits the application, and deletes two values under
 * the Options key for the version read at Load.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace CallaFen
{
    public class PptFileItem : FileItemBase
    {
        PowerPoint.Application app;

        public int AdvanceTime
        {
            get
            {
                return _AdvanceTime;
            }
            set
            {
                _AdvanceTime = value;
            }
        }
        private int _AdvanceTime = 10;
        
        public bool bAdvanceOnTime
        {
            get
            {
                return _bAdvanceOnTime;
            }
            set
            {
                _bAdvanceOnTime = value;
            }
        }
        private bool _bAdvanceOnTime = true;

        /// <summary>
        /// Maps the effect names to the codes Load acts on: 0 for no effect, 1 for random, and 2 to
        /// keep the file's own transitions.
        /// </summary>
        public static Dictionary<string, int> ppEntryEffect = new Dictionary<string, int>()
        {
            { ZjStr.str_Null, 0 },
            { ZjStr.str_Eff_Suiji, 1 },
            { ZjStr.str_pptEff_Custom, 2 }
        };
        private int _pptEff = 2;
        /// <summary>
        /// The getter returns the name matching _pptEff, or empty if none does. The setter throws
        /// KeyNotFoundException for a name not in the table.
        /// </summary>
        public string entryEffect
        {
            get
            {
                string str = "";
                foreach (KeyValuePair<string, int> d in ppEntryEffect)
                {
                    if (d.Value == _pptEff)
                    {
                        str = d.Key;
                    }
                }
                return str;
            }
            set 
            { 
                _pptEff = ppEntryEffect[value];
            }
        }

        //ppt有两种视图：SlideShowWindow(SldShwWn)和normal(Doc)
        // 以SldShow为主

        //调用时slideshow窗口的上关系
        public int left = 0;
        /// <summary>
        /// With left, these place the show window in objApp_SlideShowBegin. Width and height are
        /// set on the window itself, and the SetWindowPos call passes SWP_NOSIZE, so it only moves
        /// and shows it.
        /// </summary>
        public int top = 0;
        public int width = 256;
        public int height = 192;

        //调用时播放界面的DC
        public int PlayFrmIndex;

        /// <summary>
        /// bAssistantOn holds the assistant state found at Load. bNoSupport is true only when Load
        /// switched the assistant off, so Close switches it back on only in that case.
        /// </summary>
        private bool bAssistantOn;
        private bool bNoSupport;

        public override Control Open()
        {
            return base.Open();
        }

        /// <summary>
        /// Opens the file in PowerPoint, sets every slide's transition from AdvanceTime,
        /// bAdvanceOnTime and entryEffect, and runs the show; objApp_SlideShowBegin places its window
        /// at left top width height.
        /// </summary>
        public override bool Load()
        {
            app = new PowerPoint.Application();
            ver = app.Version;

            // 放映时不要小助手: 开着就关掉, Close 时恢复
            bAssistantOn = app.Assistant.On;
            bNoSupport = bAssistantOn;
            if (bNoSupport)
                app.Assistant.On = false;

            objPresSet = app.Presentations;
            objPres = objPresSet.Open(FileName, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            objSlides = objPres.Slides;
            objSldRng = objSlides.Range();
            objSST = objSldRng.SlideShowTransition;
            objSST.AdvanceOnTime = bAdvanceOnTime ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            objSST.AdvanceTime = AdvanceTime;
            if (_pptEff == 0)
                objSST.EntryEffect = PowerPoint.PpEntryEffect.ppEffectNone;
            else if (_pptEff == 1)
                objSST.EntryEffect = PowerPoint.PpEntryEffect.ppEffectRandom;
            // 2: 用文件自己的切换效果

            app.SlideShowBegin += objApp_SlideShowBegin;
            app.SlideShowEnd += objApp_SlideShowEnd;

            // state goes to Looping here and back to Idle in Close or when the show ends.
            state = State.Looping;
            objSSS = objPres.SlideShowSettings;
            objSSS.Run();
            return true;
        }

        public void Close() // 安全退出, 如果不对其他进程产生影响
        {
            state = State.Idle;
            if (objWnd != null)
            {
                objWnd.View.Exit();
                objWnd = null;
            }

            // 恢复小助手
            if (bNoSupport && bAssistantOn)
            {
                app.Assistant.On = true;
                app.Assistant.Visible = false;
            }

            try
            {
                if (app != null)
                {
                    // Presentations is 1-based and is closed from the end so that the indexes left
                    // are still valid.
                    // One that fails to close does not keep PowerPoint from quitting.
                    for (int i = app.Presentations.Count; i >= 1; --i)
                        try { app.Presentations[i].Close(); } catch { }

                    app.Quit();
                }
            }
            catch
            {
            }

            //根据ppt版本清除注册表键值(终极解决黑屏)
            //因为jigsaw多开和慢速机器可能导致ppt黑屏
            //也可能是因为第一版无用的代码残留，如用alt+tab切换到ppt我也怀疑跟这个有关
            //只有把多余的键值清除才能解决问题
            //最坏的情况是放映完毕后用户的注册表与从前完全不一样
            //解决的办法是我们在注册表中记录下原始的那些键值下次再改回去
            //但未知的影响还是很大所以这里只删不改
            //最后判决的结果得到一个公式：
            //干净的退出->清注册表->问题解决

            objSSS = null;
            objWnd = null;
            objPres = null;
            app = null;

            // References are dropped and a collection is forced so the runtime can release the COM
            // objects they wrapped before the registry is changed.
            GC.Collect();

            // 恢复配置
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                // ver is the version string read from app.Version in Load and names the Office
                // key. Passing false lets DeleteValue skip a missing value without throwing.
                rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    string.Format(@"Software\Microsoft\Office\{0}\PowerPoint\Options", ver), true);
                if (rk != null)
                {
                    rk.DeleteValue("SSEndOnBlankSlide", false);
                    rk.DeleteValue("SSMenuButton", false);
                    rk.Close();
                }
            }
            catch
            {
                // On failure the key is still closed, and the error is not passed on.
                if (rk != null)
                    rk.Close();
            }
        }

        private PowerPoint.Presentations objPresSet;
        private PowerPoint.Presentation objPres;
        private PowerPoint.Slides objSlides;
        private PowerPoint.SlideShowWindow objWnd;
        private PowerPoint.SlideShowTransition objSST;
        private PowerPoint.SlideShowSettings objSSS;
        private PowerPoint.SlideRange objSldRng;

        /// <summary>
        /// Raised by PowerPoint when the show ends; everything is torn down through Close.
        /// </summary>
        private void objApp_SlideShowEnd(PowerPoint.Presentation Pres)
        {
            objWnd = null;
            state = State.Idle;
            Close();
        }

        private PlayForm playform;
        public void SetPlayFrm(PlayForm pf)
        {
            playform = pf;
        }

        private delegate void SetPlayFormZOrder(int hWnd);
        /// <summary>
        /// Places the play form right below hWnd in the z-order without moving or resizing it.
        /// Called from another thread, it re-invokes itself on the form's UI thread.
        /// </summary>
        public void SetPlyFmZOrder(int hWnd)
        {
            if (playform.InvokeRequired)
            {
                SetPlayFormZOrder sf = new SetPlayFormZOrder(SetPlyFmZOrder);
                playform.Invoke(sf, hWnd);
            }
            else
            {
                WinApi.SetWindowPos(playform.Handle, hWnd,
                    playform.Left, playform.Top,
                    playform.Width, playform.Height, WinApi.SWP_NOSIZE | WinApi.SWP_NOMOVE | WinApi.SWP_NOOWNERZORDER);
            }
        }

        /// <summary>
        /// Keeps the show window for Close, sets its size, then moves it to left and top and shows
        /// it.
        /// </summary>
        private void objApp_SlideShowBegin(PowerPoint.SlideShowWindow Wn)
        {
            objWnd = Wn;
            try
            {
                Wn.Width = width; 
                Wn.Height = height;

                // 将ppt窗口磨到前台，会影响提示框的显示
                WinApi.SetWindowPos((IntPtr)Wn.HWND, -1,
                    left, top, width, height, WinApi.SWP_SHOWWINDOW | WinApi.SWP_NOSIZE);
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Semicolon-separated patterns for the extensions this item handles.
        /// </summary>
        public static string Ext()
        {
            return "*.ppt;*.pptx";
        }

        public static string Describe()
        {
            return "MS PowerPoint File";
        }

        private string ver = "";
    }
}
