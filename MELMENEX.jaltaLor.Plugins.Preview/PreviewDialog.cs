/*
 * Hosts the native preview as a dockable view. The dialog initializes the shared preview.dll on
 * load, forwards paint events to its Draw with the project's current image, image version and a
 * channel number, and shuts it down on close. A static count shared by all instances tracks how
 * many open dialogs use the native preview. The first to load calls the library's Init, later ones
 * only move its window with SetWindowParent, and only the last to close calls its Exit. Project
 * selection changes on this dialog's device update the channel number and trigger a repaint.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using MELMENEX.jaltaLor.PluginInterface;
using MELMENEX.jaltaLor.GeneralLogic;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing;

namespace MELMENEX.jaltaLor.Plugins.Preview
{
    public partial class PreviewDialog : DockContent, IPluginDialog, IPluginPreview
    {
        #region Fields

        /// <summary>
        /// The Views menu item's tag carries this ID, and the toolbar button finds open preview
        /// views by comparing their ID to this value.
        /// </summary>
        internal static Guid id = new Guid("{BD623290-9CF9-42af-9E1C-C367458F281D}");

        private IPluginPreview preview;
        private Project project;
        /// <summary>
        /// Static, so it counts dialogs across every instance rather than flagging this one; e.g.
        /// two open dialogs give 2, and the native library is torn down only when the closing one
        /// sees 1.
        /// </summary>
        private static int initialized = 0;
        /// <summary>
        /// Channel passed to the native Draw; set from the selected item, -1 when the selection has
        /// no single channel, and 0 until the first matching selection.
        /// </summary>
        private int channelNumber;
        private Point location;
        private Device device;

        #endregion

        #region Constructors

        public PreviewDialog()
        {
            // String resources must be set up first because the tab and window titles below are
            // loaded through StringResources.
            InitStringResources();
            this.InitializeComponent();
            // Paint, resize and closing handlers go on this form itself, since MainDialog returns
            // this.
            this.InitHandler(true);
            this.TabText = StringResources.LoadString("{C40E31A1-61BF-406e-9689-D01A420E920B}");
            this.Text = StringResources.LoadString("{C40E31A1-61BF-406e-9689-D01A420E920B}");
        }

        #endregion

        #region Event Handler

        void Project_OnDeviceChanged(Device device, ChangeEventArgs eventArgs)
        {
            // Repaints on any device change while initialized, without checking which device
            // changed.
            if (this.Initialized)
            {
                Logging.WriteLine("{D3AC716F-8825-40c5-8EDD-52B47EE76AD1}Invalidating preview dialog. Cause: OnDeviceChanged event.");
                this.MainDialog.Invalidate();
            }
        }

        void Project_SelectionChanged(object o, SelectionChangedEventArgs eventArgs)
        {
            if (!this.Initialized)
            {
                return;
            }
            // A sender that is not an Item becomes null here, and ForThisDevice then throws on it,
            // as it does for any unlisted item type.
            Item it = o as Item;
            if (!ForThisDevice(it))
            {
                return;
            }
            // Only selections on this dialog's own device change the channel; e.g. selecting a
            // channel numbered 3 on that device makes the next paint draw channel 3.
            SetChannelNumber(it);
            Logging.WriteLine("{D0191708-3D80-43f4-B587-643073F3269A}Invalidating preview dialog. Cause: SelectionChanged event.");
            this.Invalidate();
        }

        /// <summary>
        /// Init runs before base.OnLoad raises Load, so the count and event subscriptions are in
        /// place first. Its result is ignored: a refused Init leaves the view painting the fallback
        /// text.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            ((IPluginPreview)this).Init(this.MainDialog.Handle);
            base.OnLoad(e);
        }

        void MainDialog_Paint(object sender, PaintEventArgs e)
        {
            Trace.WriteLine("******************Preview Dialog paint event.***************************");
            if (this.Initialized)
            {
                Logging.WriteLine("{65F43AC6-F0C6-4ba5-9A62-FA9B9692717B}Drawing preview. Cause: paint event in preview dialog.");
                // The native Draw paints straight onto this HDC, and it must be released before
                // the Graphics object is used again.
                IntPtr hdc = e.Graphics.GetHdc();
                // Calls the wrapper directly rather than the dialog's own Draw, since the
                // initialized check has already been made here.
                this.Preview.Draw(hdc, Project.GetImage(), Project.ImageVersion, channelNumber);
                e.Graphics.ReleaseHdc(hdc);
                
            }
            else
            {
                // Without a native preview, the view shows a resource string across the visible
                // clip area instead.
                e.Graphics.DrawString(StringResources.LoadString("{E4525F60-0252-4e41-9E04-C8E2B7EA1504}"), SystemFonts.CaptionFont, SystemBrushes.ControlText, e.Graphics.VisibleClipBounds);
            }
        }

        void MainDialog_SizeChanged(object sender, EventArgs e)
        {
            Logging.WriteLine("{9F2B980F-0AB1-441e-838E-51D97137BB22}Invalidating preview dialog. Cause: SizeChanged event.");
            // Invalidating makes the native preview redraw at the new size on the next paint.
            this.Invalidate();
        }

        void MainDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.Initialized)
            {
                // Handlers are detached before Exit because detaching unsubscribes project events
                // only while Initialized is true, and it needs Project, which Exit clears on the
                // last reference.
                this.InitHandler(false);
                ((IPluginPreview)this).Exit();
            }
        }

        #endregion

        #region IPluginDialog Members

        Project IPluginDialog.Project
        {
            // Must be set before the dialog loads for Init to subscribe to the project's device
            // and selection events.
            set { project = value; }
        }

        DockContent IPluginDialog.MainDialog
        {
            get { return this; }
        }

        /// <summary>
        /// Only stored; nothing in this class applies it to the form's position.
        /// </summary>
        Point IPluginDialog.Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        Guid IPluginDialog.ID
        {
            get { return id; }
        }

        Device IPluginDialog.Device
        {
            // The device whose selections this view follows; ForThisDevice compares against it.
            set { this.device = value; }
        }

        Version IPluginDialog.Version
        {
            get { return ((IPluginPreview)this).Version; }
        }

        string IPluginDialog.Name
        {
            get { return ((IPluginPreview)this).Name; }
        }

        #endregion

        #region Preview properties

        /// <summary>
        /// Created on first use and set to null by the last Exit, so a later Init gets a fresh
        /// wrapper.
        /// </summary>
        private IPluginPreview Preview
        {
            get
            {
                if (preview == null)
                {
                    preview = new Preview();
                }
                return preview;
            }
            set
            {
                preview = value;
            }
        }

        #endregion

        #region Other Properties

        Project Project
        {
            get { return project; }
        }

        bool LastReference
        {
            // True when this is the only dialog still counted.
            get { return initialized == 1; }
        }

        bool Initialized
        {
            get { return initialized > 0; }
            // Setting true adds one to the shared count and setting false subtracts one, so this
            // is not a plain flag.
            set
            {
                if (value)
                {
                    initialized++;
                }
                else
                {
                    initialized--;
                }
            }
        }

        DockContent MainDialog
        {
            get
            {
                return ((IPluginDialog)this).MainDialog;
            }
        }

        Device Device
        {
            get { return device; }
        }

        #endregion

        #region IPluginPreview Members

        bool IPluginPreview.Init(IntPtr hWnd)
        {
            // For the first dialog the count is 0, so the native Init runs, and success makes the
            // count 1. A second dialog finds 1, reparents the existing native preview into its own
            // window and raises the count to 2.
            if (!this.Initialized)
            {
                // A refused Init leaves the count as it was, so the next view tries again.
                if (this.Preview.Init(hWnd))
                {
                    Initialized = true;
                }
            }
            else
            {
                this.Preview.SetWindowParent(hWnd);
                Initialized = true;
            }
            // Subscribe for events
            if (this.project != null)
            {
                Project.OnDeviceChanged += new DeviceChanged(Project_OnDeviceChanged);
                Project.SelectionChanged += new SelectionChangedEventHandler(Project_SelectionChanged);
            }
            // Reports the shared state, so the result is true even when another dialog had already
            // initialized the library.
            return Initialized;
        }

        void IPluginPreview.SetWindowParent(IntPtr hWnd)
        {
            // Does nothing when no dialog has initialized the native preview.
            if (Initialized)
            {
                this.Preview.SetWindowParent(hWnd);
                
            }
        }

        void IPluginPreview.Draw(IntPtr hDC, byte[] image, uint imageVersion, int channel)
        {
            if (Initialized)
            {
                this.Preview.Draw(hDC, image, imageVersion, channel);
            }
            else
            {
                // Unlike the paint handler, which checks first, a direct call before Init fails
                // here.
                throw new InvalidOperationException("{84A5C41B-3566-46e8-8285-5EB312064CE1}" + 
                    "You must call Init before you call any other method.");
            }
        }

        void IPluginPreview.Exit()
        {
            // With two dialogs open, the first to close only drops the count to 1. The second sees
            // LastReference, calls the native Exit, discards the wrapper, resets the count to 0
            // and clears its project.
            if (this.Initialized && this.LastReference)
            {
                this.Preview.Exit();
                this.Preview = null;
                this.Initialized = false;
                this.project = null;

            } else
            {
                this.Initialized = false;
            }
        }

        Version IPluginPreview.Version
        {
            get
            {
                return this.Preview.Version;
            }
        }

        string IPluginPreview.Name
        {
            get
            {
                return this.Preview.Name;
            }
        }

        #endregion

        #region Private methods
        private void InitStringResources()
        {
            // CodeBase is a file URI, and LocalPath turns it into a path for Assembly.LoadFrom.
            // The root name is the file name without extension, e.g. Plugin.dll gives Plugin.
            // Every dialog writes the same path, so the cached ResourceManager is kept.
            StringResources.AssemblyName = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            StringResources.RootName = Path.GetFileNameWithoutExtension(StringResources.AssemblyName);
        }

        private void InitHandler(bool attach)
        {
            if (attach)
            {
                MainDialog.SizeChanged += new EventHandler(this.MainDialog_SizeChanged);
                MainDialog.Paint += new PaintEventHandler(this.MainDialog_Paint);
                MainDialog.FormClosing += new FormClosingEventHandler(this.MainDialog_FormClosing);
            } else
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                MainDialog.SizeChanged -= new EventHandler(this.MainDialog_SizeChanged);
                MainDialog.Paint -= new PaintEventHandler(this.MainDialog_Paint);
                MainDialog.FormClosing -= new FormClosingEventHandler(this.MainDialog_FormClosing);
                // Project events are only unsubscribed while the count is positive, and this step
                // requires a non-null project.
                if (Initialized)
                {
                    Project.OnDeviceChanged -= new DeviceChanged(Project_OnDeviceChanged);
                    Project.SelectionChanged -= new SelectionChangedEventHandler(Project_SelectionChanged);
                }
            }            
        }

        /// <summary>
        /// Performs the same detach and Exit as the FormClosing handler when initialized, before
        /// the base class raises Closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (Initialized)
            {
                this.InitHandler(false);
                ((IPluginPreview)this).Exit();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Maps the selected item to the device that owns it and compares that with this dialog's
        /// device. Communication objects and associations are followed through their application's
        /// channel, and any other type, including null, throws.
        /// </summary>
        private bool ForThisDevice(Item item)
        {
            if (item is Parameter)
            {
                Parameter p = item as Parameter;
                return p.Device.Equals(this.Device);
            }
            if (item is SubSystem)
            {
                SubSystem ss = item as SubSystem;
                return ss.AttachedDevice.Equals(this.Device);
            }
            if (item is Device)
            {
                return ((Device)item).Equals(this.Device);
            }
            if (item is Channel)
            {
                Channel c = item as Channel;
                return c.Device.Equals(this.Device);
            }
            if (item is CommunicationObject)
            {
                CommunicationObject co = item as CommunicationObject;
                Channel c = co.Application.Channel;
                return c.Device.Equals(this.Device);
            }
            if (item is Association)
            {
                Association a = item as Association;
                Channel c = a.CommunicationObject.Application.Channel;
                return c.Device.Equals(this.Device);
            }
            throw new InvalidOperationException("{C99B6731-5B86-41f3-9AA6-7049DF4A9556}Unexpected type in PreviewDialog handling Project.SelectionChanged.");
        }

        /// <summary>
        /// Follows the same owner chains as ForThisDevice to read a channel number. Devices,
        /// subsystems and parameters without an application get -1.
        /// </summary>
        private void SetChannelNumber(Item item)
        {
            if (item is Parameter)
            {
                Parameter p = item as Parameter;
                if (p.Application != null)
                {
                    this.channelNumber = p.Application.Channel.Number;
                }
                else
                {
                    this.channelNumber = -1;
                }
            } else if (item is SubSystem ||
                item is Device)
            {
                this.channelNumber = -1;
            } else if (item is Channel)
            {
                this.channelNumber = ((Channel)item).Number;
            } else if (item is CommunicationObject)
            {
                CommunicationObject co = item as CommunicationObject;
                this.channelNumber = co.Application.Channel.Number;
            } else if (item is Association)
            {
                Association a = item as Association;
                this.channelNumber = a.CommunicationObject.Application.Channel.Number;
            }
            else
            {
                throw new InvalidOperationException("{F6F4B318-4503-4f82-8C01-F3B194E7ABB7}Unexpected type in PreviewDialog handling Project.SelectionChanged.");
            }
        }

        #endregion
    }
}
