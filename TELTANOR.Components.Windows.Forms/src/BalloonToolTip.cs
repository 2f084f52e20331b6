/*
 * Attaches balloon tooltip captions to Windows Forms controls. On Windows it uses a native
 * tooltips_class32 window held by a private NativeWindow subclass; when NativeMethods.IsWindows is
 * false it uses a managed ToolTip with IsBalloon set. The tools table maps each control to its
 * caption, and the created table records which controls are currently registered with the native
 * window. The native window is parented to a top-level control that TopLevelControl finds lazily.
 * Registrations are added or removed as control handles, visibility, mouse moves and top-level
 * handle events occur. With ShowAlways set, tips are tracked at a computed screen point and hidden
 * when the top-level control moves or its form deactivates.
 */
namespace TELTANOR.Components.Windows.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Collections;
    using System.Windows.Forms;

    /// <summary>
    /// ProvideProperty together with the GetToolTip/SetToolTip pair gives every control a ToolTip
    /// property in the designer. CanExtend limits the extender to Control instances.
    /// </summary>
    [ToolboxBitmap(typeof(BalloonToolTip), "Resources.BalloonToolTip.bmp"), ProvideProperty("ToolTip", typeof(Control))]
    public class BalloonToolTip : BalloonToolTipBase, IExtenderProvider
    {
        private IContainer components;
        /// <summary>
        /// Maps each control to its non-empty caption. A key is removed when its caption is set to
        /// null or empty, so key presence means the control has a tip.
        /// </summary>
        private readonly Hashtable tools = new Hashtable();
        private readonly ToolTipNativeWindow nativeWindow;
        /// <summary>
        /// Holds the controls whose tip is registered in the current native window. It is cleared
        /// whenever that window is destroyed, so CreateRegion can register every control again
        /// against a new handle.
        /// </summary>
        private readonly Hashtable created = new Hashtable();
        /// <summary>
        /// Cached by the TopLevelControl getter. RemoveAll and topLevelControl_ParentChanged reset
        /// it to null so it is resolved again.
        /// </summary>
        private Control topLevelControl;
        private ContentAlignment alignment = ContentAlignment.BottomLeft;
        private bool absolute;
        private bool showAlways;
        private bool useExactPositioning;
        private Point balloonPosition;
        private bool active = true;
        /// <summary>
        /// Created only on the non-Windows path, on the first SetToolTip call. It is owned by
        /// components, so Dispose releases it.
        /// </summary>
        private ToolTip managedToolTip;

        
        /// <summary>
        /// Creates only the wrapper. The native handle is created later, on demand, through the
        /// Handle property or RecreateHandle.
        /// </summary>
        public BalloonToolTip()
        {
            this.InitializeComponent();
            this.nativeWindow = new ToolTipNativeWindow();
        }

        /// <summary>
        /// Adds the instance to the container so it is disposed along with the container.
        /// </summary>
        public BalloonToolTip(IContainer container) : this()
        {
            container.Add(this);
        }

        [Description("The alignment of the balloon relative to the parent control."), DefaultValue(ContentAlignment.BottomLeft), Category("Appearance")]
        public ContentAlignment Alignment
        {
            get
            {
                return this.alignment;
            }
            set
            {
                this.alignment = value;
            }
        }

        [Description("Indicates whether absolute positioning should be used."), DefaultValue(false), Category("Appearance")]
        public bool Absolute
        {
            get
            {
                return this.absolute;
            }
            set
            {
                this.absolute = value;
            }
        }

        [Category("Appearance"), DefaultValue(false), Description("Indicates whether exact positioning as specified by the BalloonPosition property should be used.")]
        public bool UseExactPositioning
        {
            get
            {
                return this.useExactPositioning;
            }
            set
            {
                this.useExactPositioning = value;
            }
        }

        [Description("The exact position of the balloon tooltip, if UseExactPositioning is true."), Category("Appearance"), DefaultValue(false)]
        public Point BalloonPosition
        {
            get
            {
                return this.balloonPosition;
            }
            set
            {
                this.balloonPosition = value;
            }
        }

        [Category("Behavior"), DefaultValue(true), Description("Determines if the tool tip is active. A tip will only appear if the tool tip has been activated.")]
        public bool Active
        {
            get
            {
                return this.active;
            }
            set
            {
                // Acts only on a real change. If a live native window exists outside design mode,
                // 0x401 is sent with 1 or 0 so the window follows. Otherwise the value is only
                // stored, and CreateHandle applies it when the window is built.
                if (this.active != value)
                {
                    this.active = value;
                    if (!base.DesignMode && this.nativeWindow.IsHandleCreated)
                    {
                        var handleRef = new HandleRef(this.nativeWindow, this.nativeWindow.Handle);
                        NativeMethods.SendMessage(handleRef, 0x401, new IntPtr(Convert.ToInt32(value)), IntPtr.Zero);
                    }
                }
            }
        }

        [Description("Indicates whether tooltips should always be displayed, even if the mouse is not over the control."), DefaultValue(false), Category("Behavior")]
        public bool ShowAlways
        {
            get
            {
                return this.showAlways;
            }
            set
            {
                // ShowAlways changes the flags that GetTOOLINFO builds, so existing registrations
                // are stale. RecreateHandle rebuilds the window and registers every tip again with
                // the new flags.
                if (value != this.showAlways)
                {
                    this.showAlways = value;
                    if (this.nativeWindow.IsHandleCreated)
                    {
                        this.RecreateHandle();
                    }
                }
            }
        }

        /// <summary>
        /// When the native window exists, sends 0x420 with the icon as wParam and the title as
        /// text. The message goes to the native window once for each control whose handle exists.
        /// </summary>
        protected override void OnTitleChanged(EventArgs e)
        {
            if (this.nativeWindow.IsHandleCreated)
            {
                foreach (Control control in this.tools.Keys)
                {
                    if (control.IsHandleCreated)
                    {
                        HandleRef wParam = new HandleRef(this, this.Handle);
                        string title = this.Title;
                        NativeMethods.SendMessage(wParam, 0x420, new IntPtr((int)this.Icon), title);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as OnTitleChanged, so either change pushes the current title and icon
        /// pair.
        /// </summary>
        protected override void OnIconChanged(EventArgs e)
        {
            if (this.nativeWindow.IsHandleCreated)
            {
                foreach (Control control in this.tools.Keys)
                {
                    if (control.IsHandleCreated)
                    {
                        HandleRef wParam = new HandleRef(this, this.Handle);
                        string title = this.Title;
                        NativeMethods.SendMessage(wParam, 0x420, new IntPtr((int)this.Icon), title);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached control, or scans the captioned controls. A top-level Form is used as
        /// it is; otherwise the Parent chain is walked to its root. A control with no parent that
        /// is not a Form is skipped. If nothing is found it returns null without hooking events,
        /// and the next read scans again.
        /// </summary>
        private Control TopLevelControl
        {
            get
            {
                if (this.topLevelControl != null)
                {
                    return this.topLevelControl;
                }
                foreach (Control control in this.tools.Keys)
                {
                    if (control != null)
                    {
                        var form = control as Form;
                        if ((form != null) && form.TopLevel)
                        {
                            this.topLevelControl = control;
                            break;
                        }
                    }
                    if ((control != null) && (control.Parent != null))
                    {
                        Control control2 = control;
                        while (control2.Parent != null)
                        {
                            control2 = control2.Parent;
                        }
                        this.topLevelControl = control2;
                        if (this.topLevelControl != null)
                        {
                            break;
                        }
                    }
                }
                if (this.topLevelControl == null)
                {
                    return this.topLevelControl;
                }
                // Hooks the root's handle and parent events once, when it is first resolved. If
                // the root's handle already exists, the created handler is run at once so regions
                // register without waiting for an event.
                this.topLevelControl.HandleCreated += new EventHandler(this.topLevelControl_HandleCreated);
                this.topLevelControl.HandleDestroyed += new EventHandler(this.topLevelControl_HandleDestroyed);
                if (this.topLevelControl.IsHandleCreated)
                {
                    this.topLevelControl_HandleCreated(this.topLevelControl, EventArgs.Empty);
                }
                this.topLevelControl.ParentChanged += new EventHandler(this.topLevelControl_ParentChanged);
                return this.topLevelControl;
            }
        }

        /// <summary>
        /// Reading this creates the native window if needed. That path needs a resolved top-level
        /// control, because GetCreateParams reads its Handle.
        /// </summary>
        private IntPtr Handle
        {
            get
            {
                if (!this.nativeWindow.IsHandleCreated)
                {
                    this.CreateHandle();
                }
                return this.nativeWindow.Handle;
            }
        }

        /// <summary>
        /// Destroys the native window handle and disposes the container, which owns managedToolTip
        /// when it exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.nativeWindow.Handle != IntPtr.Zero)
                {
                    this.nativeWindow.DestroyHandle();
                }
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }

        /// <summary>
        /// Returns the empty string for a control that has no caption in tools, never null.
        /// </summary>
        [DefaultValue(""), Category("Appearance"), Description("Determines the tool tip shown when the mouse hovers over the control.")]
        public string GetToolTip(Control control)
        {
            var str = (string)this.tools[control];
            if (str != null)
            {
                return str;
            }
            return string.Empty;
        }

        public override void SetToolTip(Control control, string caption)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            // Off Windows there is no native balloon control: the tip is a balloon ToolTip that
            // shows on hover, or at once when ShowAlways is set.
            if (!NativeMethods.IsWindows)
            {
                if (this.managedToolTip == null)
                {
                    this.managedToolTip = new ToolTip(this.components) { IsBalloon = true };
                }
                this.managedToolTip.ToolTipTitle = this.Title ?? string.Empty;
                this.managedToolTip.ToolTipIcon = this.Icon;
                if (string.IsNullOrEmpty(caption))
                {
                    this.tools.Remove(control);
                }
                else
                {
                    this.tools[control] = caption;
                }
                this.managedToolTip.SetToolTip(control, caption);
                if (this.showAlways && !string.IsNullOrEmpty(caption) && control.IsHandleCreated && control.Visible)
                {
                    // Shows the tip at once below the control (y equals its height) when
                    // ShowAlways is set and the control is visible with a handle.
                    this.managedToolTip.Show(caption, control, 0, control.Height);
                }
                return;
            }
            // inHash records whether the control already had a caption. toolTipNull records
            // whether the new caption is null or empty. Both are read before tools is updated.
            bool inHash = false, toolTipNull = false;

            if (this.tools.ContainsKey(control))
            {
                inHash = true;
            }

            if (string.IsNullOrEmpty(caption))
            {
                toolTipNull = true;
            }

            // Example trace: SetToolTip(c, "a") on a new control takes the branch below that hooks
            // events; SetToolTip(c, "b") then takes the update branch; SetToolTip(c, "") removes c
            // and takes the unhook branch. Clearing a control that was never added changes
            // nothing.
            if (inHash && toolTipNull)
            {
                this.tools.Remove(control);
            }
            else if (!toolTipNull)
            {
                this.tools[control] = caption;
            }
            // For a newly captioned control, an existing native window is rebuilt and every tip
            // registered again. Handle events are then hooked, and if the control already has a
            // handle the created handler runs at once.
            if (!inHash && !toolTipNull)
            {
                if (this.nativeWindow.IsHandleCreated)
                {
                    this.DestroyHandle();
                    this.created.Clear();
                    this.CreateHandle();
                    this.CreateAllRegions();
                }
                control.HandleCreated += new EventHandler(this.control_HandleCreated);
                control.HandleDestroyed += new EventHandler(this.control_HandleDestroyed);
                if (control.IsHandleCreated)
                {
                    this.control_HandleCreated(control, EventArgs.Empty);
                }
            }
            else
            {
                // True only when the control handle, a resolved top-level control and that
                // control's handle all exist. The && chain resolves TopLevelControl only after the
                // control handle is known to exist.
                bool flag3 = (control.IsHandleCreated && (this.TopLevelControl != null)) && this.TopLevelControl.IsHandleCreated;
                // Updates an already registered tip by sending 0x436 with a TOOLINFO that carries
                // the new text. When ShowAlways is set, tracking is restarted.
                if (inHash && !toolTipNull && (flag3 && !base.DesignMode))
                {
                    var info = new HandleRef(this, this.Handle);
                    var structure = this.GetTOOLINFO(control, caption);
                    IntPtr ptr = NativeMethods.SendMessage(info, 0x436, IntPtr.Zero, ref structure);
                    if (ptr != IntPtr.Zero)
                    {
                        throw new InvalidOperationException("Failed to add the tip to the native balloon tool tip control.");
                    }
                    if (this.showAlways)
                    {
                        this.SetTrackActive(control);
                    }
                }
                else if (inHash && toolTipNull && !base.DesignMode)
                {
                    control.HandleCreated -= new EventHandler(this.control_HandleCreated);
                    control.HandleDestroyed -= new EventHandler(this.control_HandleDestroyed);
                    control.VisibleChanged -= new EventHandler(this.control_VisibleChanged);
                    if (control.IsHandleCreated)
                    {
                        this.control_HandleDestroyed(control, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The native window is parented to the top-level control. The stored Active value is sent
        /// with 0x401 so a rebuilt window keeps the same active state.
        /// </summary>
        private void CreateHandle()
        {
            this.nativeWindow.CreateHandle(this.TopLevelControl);
            var handleRef = new HandleRef(this, this.Handle);
            NativeMethods.SendMessage(handleRef, 0x401, new IntPtr(Convert.ToInt32(this.active)), IntPtr.Zero);
        }

        /// <summary>
        /// Skipped in design mode. created is cleared because its entries refer to the destroyed
        /// window, and CreateAllRegions then registers each captioned control again.
        /// </summary>
        private void RecreateHandle()
        {
            if (!base.DesignMode)
            {
                if (this.nativeWindow.IsHandleCreated)
                {
                    this.nativeWindow.DestroyHandle();
                }
                this.created.Clear();
                this.CreateHandle();
                this.CreateAllRegions();
            }
        }

        /// <summary>
        /// cbSize comes from Marshal.SizeOf of the struct. uId is the control's own handle, and
        /// reading Control.Handle creates that handle if it is missing. Flags start at 0x1;
        /// Absolute adds 0x80; ShowAlways adds 0x20, otherwise 0x110 is added. Example: Absolute
        /// true and ShowAlways false gives 0x1|0x80|0x110 = 0x191.
        /// </summary>
        private TOOLINFO GetTOOLINFO(Control control, string text)
        {
            var structure = new TOOLINFO();
            structure.cbSize = Marshal.SizeOf(structure);
            structure.uFlags = 0x1;
            if (this.absolute)
            {
                structure.uFlags |= 0x80;
            }
            if (this.showAlways)
            {
                structure.uFlags |= 0x20;
            }
            else
            {
                structure.uFlags |= 0x110;
            }
            structure.hwnd = IntPtr.Zero;
            structure.uId = control.Handle;
            structure.lpszText = text;
            return structure;
        }

        /// <summary>
        /// Returns the X offset in client coordinates. Left alignments use 5, centre uses width/2,
        /// right uses width-5. For a width of 120 that gives 5, 60 or 115. Any other value returns
        /// 0.
        /// </summary>
        private int GetPositionXCoordinate(Control control)
        {
            switch (this.alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    return 5;

                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    return (control.Width / 2);

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    return (control.Width - 5);
            }
            return 0;
        }

        /// <summary>
        /// Returns the Y offset: top uses 8, middle uses height/2, bottom uses height-8. With the
        /// default BottomLeft and a 120x40 control, the anchor is (5, 32).
        /// </summary>
        private int GetPositionYCoordinate(Control control)
        {
            switch (this.alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    return 8;

                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    return (control.Height / 2);

                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    return (control.Height - 8);
            }
            return 0;
        }

        /// <summary>
        /// The point comes from BalloonPosition when UseExactPositioning is set, otherwise from the
        /// alignment offsets. In both cases it is in the control's client coordinates and is
        /// converted to screen coordinates by ClientToScreen. Handlers are hooked so that hiding
        /// the control, moving the top-level control or deactivating its form ends the tracked tip.
        /// </summary>
        private void SetTrackActive(Control control)
        {
            TOOLINFO structure = this.GetTOOLINFO(control, null);
            var pt = new POINT();
            if (this.useExactPositioning)
            {
                pt.x = this.balloonPosition.X;
                pt.y = this.balloonPosition.Y;
            }
            else
            {
                pt.x = this.GetPositionXCoordinate(control);
                pt.y = this.GetPositionYCoordinate(control);
            }
            NativeMethods.ClientToScreen(control.Handle, ref pt);
            control.VisibleChanged += new EventHandler(this.control_VisibleChanged);
            // Uses the cached field, not the property, so the top-level control must already be
            // resolved when this runs.
            this.topLevelControl.Move += new EventHandler(this.topLevelControl_Move);
            if (this.topLevelControl is Form)
            {
                var topLevelControl = (Form)this.topLevelControl;
                topLevelControl.Deactivate += new EventHandler(this.topLevelForm_Deactivate);
            }
            // Packs y into the high 16 bits and x into the low 16. For example, x=300 and y=200
            // gives 200*65536+300 = 13107500. The position (0x412) is sent before 0x411, whose
            // wParam is the ShowAlways flag, so the tip appears at the new point.
            int num = (pt.y * 0x10000) + pt.x;
            HandleRef wParam = new HandleRef(this, this.Handle);
            NativeMethods.SendMessage(wParam, 0x412, IntPtr.Zero, (IntPtr)num);
            NativeMethods.SendMessage(wParam, 0x411, new IntPtr(Convert.ToInt32(this.showAlways)), ref structure);
        }

        /// <summary>
        /// Unregisters each captioned control with 0x433 and removes its handlers, then clears both
        /// tables, the top-level handlers and the cache, and destroys the native window. After
        /// this, the next SetToolTip treats every control as new.
        /// </summary>
        public void RemoveAll()
        {
            if (this.managedToolTip != null)
            {
                this.managedToolTip.RemoveAll();
            }
            foreach (Control control in this.tools.Keys)
            {
                TOOLINFO lParam = this.GetTOOLINFO(control, null);
                var handleRef = new HandleRef(this.nativeWindow, this.nativeWindow.Handle);
                NativeMethods.SendMessage(handleRef, 0x433, IntPtr.Zero, ref lParam);
                control.HandleCreated -= new EventHandler(this.control_HandleCreated);
                control.HandleDestroyed -= new EventHandler(this.control_HandleDestroyed);
                control.VisibleChanged -= new EventHandler(this.control_VisibleChanged);
            }
            this.created.Clear();
            this.tools.Clear();
            this.ClearTopLevelControlEvents();
            this.topLevelControl = null;
            if (this.nativeWindow.IsHandleCreated)
            {
                this.nativeWindow.DestroyHandle();
            }
        }

        /// <summary>
        /// A tip is registered only when the control has a caption, is not already in created, both
        /// the control and top-level handles exist, and design mode is off. A zero result from
        /// 0x432 throws. The title is sent only when it is non-empty and the icon is not None.
        /// </summary>
        private void CreateRegion(Control control)
        {
            string toolTip = this.GetToolTip(control);
            bool flag = toolTip.Length > 0;
            bool flag2 = (control.IsHandleCreated && (this.TopLevelControl != null)) && this.TopLevelControl.IsHandleCreated;
            if (!this.created.ContainsKey(control) && flag )
            {
                if ( flag2 && !base.DesignMode)
                {
                    var info = new HandleRef(this, this.Handle);
                    TOOLINFO structure = this.GetTOOLINFO(control, toolTip);
                    IntPtr ptr = NativeMethods.SendMessage(info, 0x432, IntPtr.Zero, ref structure);
                    if (ptr == IntPtr.Zero)
                    {
                        throw new InvalidOperationException("Failed to add the tip to the native balloon tool tip control.");
                    }
                    if (!string.IsNullOrEmpty(this.Title) && (this.Icon != ToolTipIcon.None))
                    {
                        string title = this.Title;
                        NativeMethods.SendMessage(info, 0x420, new IntPtr((int)this.Icon), title);
                    }
                    this.created[control] = control;
                }
            }
            // Runs even when the control was already registered, so each handle or top-level event
            // restarts tracking.
            if (this.showAlways)
            {
                this.SetTrackActive(control);
            }
            // If no top-level control is cached yet, MouseMove is hooked as a retry path. Removing
            // the handler before adding it keeps at most one subscription.
            if (control.IsHandleCreated && (this.topLevelControl == null))
            {
                control.MouseMove -= new MouseEventHandler(this.control_MouseMove);
                control.MouseMove += new MouseEventHandler(this.control_MouseMove);
            }
        }

        /// <summary>
        /// Goes through tools rather than created, so every captioned control is tried.
        /// CreateRegion skips controls that are already registered.
        /// </summary>
        private void CreateAllRegions()
        {
            foreach (Control control in this.tools.Keys)
            {
                this.CreateRegion(control);
            }
        }

        /// <summary>
        /// Unregisters with 0x433 only when the control, the native window and the top-level
        /// control all have handles. If any handle is missing, the control stays in created.
        /// </summary>
        private void DestroyRegion(Control control)
        {
            bool flag = (control.IsHandleCreated && this.nativeWindow.IsHandleCreated) && ((this.topLevelControl != null) && this.topLevelControl.IsHandleCreated);
            if (this.created.ContainsKey(control))
            {
                if (flag && !base.DesignMode)
                {
                    TOOLINFO lParam = this.GetTOOLINFO(control, null);
                    var handleRef = new HandleRef(this, this.Handle);
                    NativeMethods.SendMessage(handleRef, 0x433, IntPtr.Zero, ref lParam);
                    this.created.Remove(control);
                }
            }
        }

        /// <summary>
        /// Does not clear created. Each caller clears it when the registrations should be rebuilt.
        /// </summary>
        private void DestroyHandle()
        {
            if (this.nativeWindow.IsHandleCreated)
            {
                this.nativeWindow.DestroyHandle();
            }
        }

        /// <summary>
        /// Removes every handler that TopLevelControl and SetTrackActive add to the top-level
        /// control, including Deactivate when it is a Form.
        /// </summary>
        private void ClearTopLevelControlEvents()
        {
            if (this.topLevelControl != null)
            {
                this.topLevelControl.ParentChanged -= new EventHandler(this.topLevelControl_ParentChanged);
                this.topLevelControl.HandleCreated -= new EventHandler(this.topLevelControl_HandleCreated);
                this.topLevelControl.HandleDestroyed -= new EventHandler(this.topLevelControl_HandleDestroyed);
                this.topLevelControl.Move -= new EventHandler(this.topLevelControl_Move);
                if (this.topLevelControl is Form)
                {
                    var topLevelControl = (Form)this.topLevelControl;
                    topLevelControl.Deactivate -= new EventHandler(this.topLevelForm_Deactivate);
                }
            }
        }

        /// <summary>
        /// True only when the native window exists and the operating system reports it visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return (((this.nativeWindow != null) && this.nativeWindow.IsHandleCreated) && this.nativeWindow.Visible);
            }
        }

        /// <summary>
        /// Hides the managed tip if there is one, then sends 0x411 with wParam 0 for the control's
        /// TOOLINFO. Reading Handle here creates the native window if it does not exist.
        /// </summary>
        public void Hide(Control control)
        {
            if (this.managedToolTip != null)
            {
                this.managedToolTip.Hide(control);
            }
            var handleRef = new HandleRef(this, this.Handle);
            TOOLINFO structure = this.GetTOOLINFO(control, (string)this.tools[control]);
            NativeMethods.SendMessage(handleRef, 0x411, new IntPtr(Convert.ToInt32(false)), ref structure);
        }

        /// <summary>
        /// Only controls registered in the current native window are hidden.
        /// </summary>
        private void HideAll()
        {
            foreach (Control control in this.created.Keys)
            {
                this.Hide(control);
            }
        }

        /// <summary>
        /// A hidden control loses its registration. Becoming visible again does not register it
        /// here; a later handle or top-level event does.
        /// </summary>
        private void control_VisibleChanged(object sender, EventArgs e)
        {
            var control = (Control) sender;
            if (!control.Visible)
            {
                this.DestroyRegion(control);
            }
        }

        /// <summary>
        /// A new control handle means a new uId, so the tip is registered again through
        /// CreateRegion.
        /// </summary>
        private void control_HandleCreated(object sender, EventArgs e)
        {
            this.CreateRegion((Control) sender);
        }

        private void control_HandleDestroyed(object sender, EventArgs e)
        {
            this.DestroyRegion((Control) sender);
        }

        /// <summary>
        /// Retry path used until a top-level control can be resolved. It tries to register the tip
        /// and removes itself once the control appears in created.
        /// </summary>
        private void control_MouseMove(object sender, MouseEventArgs e)
        {
            var control = (Control) sender;
            if (!this.created.ContainsKey(control) && (control.IsHandleCreated && (this.TopLevelControl != null)))
            {
                this.CreateRegion(control);
            }
            if (this.created.ContainsKey(control))
            {
                control.MouseMove -= new MouseEventHandler(this.control_MouseMove);
            }
        }

        /// <summary>
        /// The native window needs the top-level handle as its parent, so every captioned control
        /// is registered once that handle exists.
        /// </summary>
        private void topLevelControl_HandleCreated(object sender, EventArgs e)
        {
            this.CreateAllRegions();
        }

        /// <summary>
        /// The native window is parented to the destroyed handle, so it is destroyed and created is
        /// emptied. Later regions are then registered against a new window.
        /// </summary>
        private void topLevelControl_HandleDestroyed(object sender, EventArgs e)
        {
            this.DestroyHandle();
            this.created.Clear();
        }

        /// <summary>
        /// The root may have changed. The old handlers and cache are dropped, and reading
        /// TopLevelControl finds the new root and hooks its events.
        /// </summary>
        private void topLevelControl_ParentChanged(object sender, EventArgs e)
        {
            this.ClearTopLevelControlEvents();
            this.topLevelControl = null;
            this.topLevelControl = this.TopLevelControl;
        }

        /// <summary>
        /// Tracked tips sit at fixed screen points, so they are hidden when the top-level control
        /// moves.
        /// </summary>
        private void topLevelControl_Move(object sender, EventArgs e)
        {
            if (this.showAlways)
            {
                this.HideAll();
            }
        }

        /// <summary>
        /// With ShowAlways set, tracked tips are hidden when the top-level form stops being the
        /// active form.
        /// </summary>
        private void topLevelForm_Deactivate(object sender, EventArgs e)
        {
            if (this.showAlways)
            {
                this.HideAll();
            }
        }

        public bool CanExtend(object extendee)
        {
            return (extendee is Control);
        }

        /// <summary>
        /// Wraps the native tooltip window. A handle exists exactly when Handle is non-zero.
        /// </summary>
        private sealed class ToolTipNativeWindow : NativeWindow
        {
            public bool IsHandleCreated
            {
                get
                {
                    return (this.Handle != IntPtr.Zero);
                }
            }

            public bool Visible
            {
                get
                {
                    return (NativeMethods.IsWindowVisible(this.Handle) != 0);
                }
            }

            /// <summary>
            /// Builds the window from GetCreateParams, then calls SetWindowPos with HWND_TOPMOST, a
            /// zero position and size, and flags 0x13.
            /// </summary>
            public void CreateHandle(IWin32Window topLevelControl)
            {
                CreateParams createParams = GetCreateParams(topLevelControl);
                base.CreateHandle(createParams);
                var info = new HandleRef(this, this.Handle);
                NativeMethods.SetWindowPos(info, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, 0x13);
            }

            /// <summary>
            /// Parents the tooltips_class32 window to the top-level control's handle, with a fixed
            /// style, no extended style and an empty caption.
            /// </summary>
            public static CreateParams GetCreateParams(IWin32Window topLevelControl)
            {
                return new CreateParams
                {
                    Parent = topLevelControl.Handle,
                    ClassName = "tooltips_class32",
                    Style = unchecked((int)0x80000040),
                    ExStyle = 0,
                    Caption = string.Empty
                };
            }
        }
    }
}
