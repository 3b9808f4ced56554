// Zastępstwo gospodarza Office (Outlook) dla dodatku KPOTAddin: tworzy AddinModule, przekazuje mu zastępczą
// aplikację Outlook i wersję gospodarza z wiersza poleceń, po czym podłącza dodatek (AddinInitialize,
// AddinStartupComplete). Okna dialogowe dodatku zamyka po chwili, wypisując je; na końcu wypisuje paski
// i przyciski dodatku. Użycie: OfficeHost.exe wersja (np. 9.0, 12.0, 14.0).
namespace OfficeHost
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using AddinExpress.MSO;
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal class OutlookApplication : Outlook._Application
    {
        public Outlook._Inspectors Inspectors { get { return null; } }
        public Outlook._Explorers Explorers { get { return null; } }
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Użycie: OfficeHost.exe wersja_gospodarza (np. 9.0, 12.0, 14.0)");
                return 1;
            }

            Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Console.WriteLine("Okno {0}: {1}", form.GetType().Name, form.Text);
                    form.Close();
                }
            };
            timer.Start();

            KPOTAddin.AddinModule module = new KPOTAddin.AddinModule();
            module.Connect(new OutlookApplication(), args[0]);
            timer.Stop();

            foreach (Component component in module.GetContainer().Components)
            {
                ADXCommandBar bar = component as ADXCommandBar;
                if (bar != null)
                {
                    Console.WriteLine("Pasek {0} ({1}): widoczny {2}", bar.CommandBarName, bar.GetType().Name, bar.Visible);
                }
                if (component is ADXCommandBarButton || component is ADXRibbonButton)
                {
                    ADXComponent button = (ADXComponent)component;
                    Console.WriteLine("Przycisk {0} ({1}): włączony {2}", button.Caption, button.GetType().Name, button.Enabled);
                }
            }
            return 0;
        }
    }
}
