// Stand-in for ChromiumFX's browser handlers and the objects their events carry (namespaces
// Chromium and Chromium.Event). The stand-in browser raises the load events when its form loads a
// page, the drag event when files are dropped through RaiseDragEnter, the key event through
// RaiseKeyEvent and the popup event through RaiseBeforePopup; with no renderer the others never fire.
using System;
using System.Collections.Generic;
using Chromium.Event;

#pragma warning disable 67 // events a renderer would raise

namespace Chromium
{
    public class CfxLoadHandler
    {
        public event CfxOnLoadStartEventHandler OnLoadStart;

        public event CfxOnLoadEndEventHandler OnLoadEnd;

        internal void RaiseLoadStart(CfxOnLoadStartEventArgs e)
        {
            OnLoadStart?.Invoke(this, e);
        }

        internal void RaiseLoadEnd(CfxOnLoadEndEventArgs e)
        {
            OnLoadEnd?.Invoke(this, e);
        }
    }

    public class CfxDragHandler
    {
        public event CfxOnDragEnterEventHandler OnDragEnter;

        /// <summary>Drags files onto the page, as the user would from the desktop.</summary>
        public void RaiseDragEnter(params string[] fileNames)
        {
            OnDragEnter?.Invoke(this, new CfxOnDragEnterEventArgs(new CfxDragData(fileNames)));
        }
    }

    public class CfxLifeSpanHandler
    {
        public event CfxOnBeforePopupEventHandler OnBeforePopup;

        /// <summary>The page opens a popup to the URL; true when a handler took it over.</summary>
        public bool RaiseBeforePopup(string targetUrl)
        {
            var e = new CfxOnBeforePopupEventArgs(targetUrl);
            OnBeforePopup?.Invoke(this, e);
            return e.ReturnValue;
        }
    }

    public class CfxRequestHandler
    {
        public event CfxOnResourceLoadCompleteEventHandler OnResourceLoadComplete;
    }

    public class CfxContextMenuHandler
    {
        public event CfxOnBeforeContextMenuEventHandler OnBeforeContextMenu;
    }

    public class CfxKeyboardHandler
    {
        public event CfxOnKeyEventEventHandler OnKeyEvent;

        /// <summary>Presses a key on the page, as the user would.</summary>
        public void RaiseKeyEvent(int windowsKeyCode)
        {
            OnKeyEvent?.Invoke(this, new CfxOnKeyEventEventArgs(new CfxKeyEvent(windowsKeyCode)));
        }
    }

    public class CfxDisplayHandler
    {
        public event CfxOnTitleChangeEventHandler OnTitleChange;
    }

    public class CfxBrowser
    {
        private readonly Action load;

        internal CfxBrowser(Action load)
        {
            this.load = load;
        }

        public void Reload()
        {
            load();
        }
    }

    public class CfxBrowserHost
    {
        /// <summary>
        /// Setting this only stores the number, whereas in ChromiumFX setting the zoom level
        /// rescales the page.
        /// </summary>
        public double ZoomLevel { get; set; }
    }

    public class CfxFrame
    {
        /// <summary>
        /// IsMain is always false in this stub, whereas in ChromiumFX it is true for a browser's
        /// top-level frame.
        /// </summary>
        public bool IsMain { get; }
    }

    public class CfxMenuModel
    {
        public bool Clear() => true;
    }

    public class CfxDragData
    {
        private readonly string[] fileNames;

        internal CfxDragData(string[] fileNames)
        {
            this.fileNames = fileNames;
        }

        public bool IsFile => fileNames.Length > 0;

        public bool GetFileNames(List<string> names)
        {
            names.AddRange(fileNames);
            return IsFile;
        }
    }

    public class CfxKeyEvent
    {
        internal CfxKeyEvent(int windowsKeyCode)
        {
            WindowsKeyCode = windowsKeyCode;
        }

        public int WindowsKeyCode { get; }
    }
}

namespace Chromium.Event
{
    public delegate void CfxOnLoadStartEventHandler(object sender, CfxOnLoadStartEventArgs e);
    public delegate void CfxOnLoadEndEventHandler(object sender, CfxOnLoadEndEventArgs e);
    public delegate void CfxOnDragEnterEventHandler(object sender, CfxOnDragEnterEventArgs e);
    public delegate void CfxOnBeforePopupEventHandler(object sender, CfxOnBeforePopupEventArgs e);
    public delegate void CfxOnResourceLoadCompleteEventHandler(object sender, CfxOnResourceLoadCompleteEventArgs e);
    public delegate void CfxOnBeforeContextMenuEventHandler(object sender, CfxOnBeforeContextMenuEventArgs e);
    public delegate void CfxOnKeyEventEventHandler(object sender, CfxOnKeyEventEventArgs e);
    public delegate void CfxOnTitleChangeEventHandler(object sender, CfxOnTitleChangeEventArgs e);

    public class CfxOnLoadStartEventArgs : EventArgs
    {
    }

    public class CfxOnLoadEndEventArgs : EventArgs
    {
        internal CfxOnLoadEndEventArgs(CfxBrowser browser)
        {
            Browser = browser;
        }

        public CfxBrowser Browser { get; }
    }

    public class CfxOnLoadErrorEventArgs : EventArgs
    {
    }

    public class CfxOnDragEnterEventArgs : EventArgs
    {
        internal CfxOnDragEnterEventArgs(CfxDragData dragData)
        {
            DragData = dragData;
        }

        public CfxDragData DragData { get; }
    }

    public class CfxOnBeforePopupEventArgs : EventArgs
    {
        internal CfxOnBeforePopupEventArgs(string targetUrl)
        {
            TargetUrl = targetUrl;
        }

        public string TargetUrl { get; }

        public bool ReturnValue { get; private set; }

        public void SetReturnValue(bool value)
        {
            ReturnValue = value;
        }
    }

    public class CfxOnResourceLoadCompleteEventArgs : EventArgs
    {
    }

    public class CfxOnBeforeContextMenuEventArgs : EventArgs
    {
        public CfxMenuModel Model { get; }

        public CfxFrame Frame { get; }
    }

    public class CfxOnKeyEventEventArgs : EventArgs
    {
        internal CfxOnKeyEventEventArgs(CfxKeyEvent keyEvent)
        {
            Event = keyEvent;
        }

        public CfxKeyEvent Event { get; }
    }

    public class CfxOnTitleChangeEventArgs : EventArgs
    {
        public string Title { get; }
    }

    public class CfxStringVisitorVisitEventArgs : EventArgs
    {
        public string String { get; }
    }
}
