// Zastępstwo Add-in Express (przestrzeń nazw AddinExpress.MSO), komercyjnego frameworku dodatków Office,
// którego nie ma tutaj: tylko typy i składowe używane przez KPOTAddin. Paski i przyciski jedynie przechowują
// swoje ustawienia; ADXAddinModule pozwala gospodarzowi przekazać aplikację i wersję gospodarza oraz wywołać
// AddinInitialize i AddinStartupComplete, jak robią to Office i Add-in Express przy podłączeniu dodatku.
namespace AddinExpress.MSO
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public enum ADXStartMode { adxsmStartup, adxsmStartAfter }

    public enum ADXMsoButtonStyle { adxMsoButtonIconAndCaption }

    [Flags]
    public enum ADXOfficeHostApp { ohaExcel = 1, ohaWord = 2, ohaOutlook = 4 }

    [Flags]
    public enum ADXRibbons { msrExcelWorkbook = 1, msrWordDocument = 2, msrOutlookMailRead = 4, msrOutlookMailCompose = 8, msrOutlookExplorer = 16 }

    public interface IRibbonControl
    {
        object Context { get; }
    }

    public class ADXAddinModule : Component
    {
        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;

        public object HostApplication { get; private set; }
        public string HostVersion { get; private set; }
        public ADXStartMode StartMode { get; set; }
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        /// <summary>
        /// Registers nothing in this stub, unlike Add-in Express, where ADXRegister writes the
        /// add-in's COM registration; ADXUnregister below likewise removes nothing.
        /// </summary>
        public static void ADXRegister(Type t)
        {
        }

        public static void ADXUnregister(Type t)
        {
        }

        /// <summary>
        /// Podłączenie dodatku przez gospodarza: aplikacja i wersja gospodarza, potem AddinInitialize i AddinStartupComplete.
        /// </summary>
        public void Connect(object hostApplication, string hostVersion)
        {
            HostApplication = hostApplication;
            HostVersion = hostVersion;
            AddinInitialize?.Invoke(this, EventArgs.Empty);
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Wspólne ustawienia pasków, przycisków i elementów wstążki; każdy składnik należy do kontenera modułu.
    /// </summary>
    public class ADXComponent : Component
    {
        public ADXComponent(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public List<ADXComponent> Controls { get; } = new List<ADXComponent>();
    }

    public class ADXCommandBar : ADXComponent
    {
        public ADXCommandBar(IContainer container) : base(container) { }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public bool UseForRibbon { get; set; }
        public bool Visible { get; set; } = true;
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container) { }
    }

    public class ADXOlInspectorCommandBar : ADXCommandBar
    {
        public ADXOlInspectorCommandBar(IContainer container) : base(container) { }
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container) { }

        public ADXOfficeHostApp SupportedApp { get; set; }
    }

    public class ADXCommandBarButton : ADXComponent
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }

        /// <summary>
        /// Nothing in this stub raises Click, whereas Add-in Express raises it when the user clicks
        /// the button in the Office host.
        /// </summary>
        public event ADXClick_EventHandler Click;

        public string ControlTag { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public string TooltipText { get; set; }
    }

    public class ADXRibbonComponent : ADXComponent
    {
        public ADXRibbonComponent(IContainer container) : base(container) { }

        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonButton : ADXRibbonComponent
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        /// <summary>
        /// OnClick is never raised here, unlike Add-in Express, which raises it when the ribbon
        /// button is clicked.
        /// </summary>
        public event ADXRibbonOnAction_EventHandler OnClick;

        public string ScreenTip { get; set; }
    }

    public class ADXRibbonTab : ADXRibbonComponent
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
    }

    public class ADXRibbonGroup : ADXRibbonComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonMenuSeparator : ADXRibbonComponent
    {
        public ADXRibbonMenuSeparator(IContainer container) : base(container) { }
    }

    public class ADXRibbonContextMenu : ADXRibbonComponent
    {
        public ADXRibbonContextMenu(IContainer container) : base(container) { }

        public StringCollection ContextMenuNames { get; } = new StringCollection();
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>
        /// None of these events is raised in this stub, whereas Add-in Express raises them as
        /// Outlook inspectors and explorers are activated, deactivated or closed.
        /// </summary>
        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlExplorer_EventHandler ExplorerActivate;
        public event ADXOlExplorer_EventHandler ExplorerDeactivate;
        public event ADXOlExplorer_EventHandler ExplorerClose;
    }
}
