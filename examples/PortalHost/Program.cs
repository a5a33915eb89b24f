// Plays the FIM Portal's part for the PowerShell activity's settings page:
//   mono PortalHost.exe ["dataKey=value" ...] [--view]
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.UI;
using Microsoft.IdentityManagement.WebUI.Controls;
using Microsoft.ResourceManagement.Workflow.Activities;

namespace PortalHost
{
    public static class Program
    {
        // The portal loads the page by its type name.
        public static ActivitySettingsPart LoadPage()
        {
            // Finds the page by its assembly-qualified name. The first true makes a missing type
            // throw, which Main reports as exit code 1, and the second lets a non-public
            // constructor be used.
            var part = (ActivitySettingsPart)Activator.CreateInstance(Type.GetType("WebUI.PowershellActivitySettingsPart, WebUI", true), true);
            part.ID = "powershellActivity";
            return part;
        }

        public static int Main(string[] args)
        {
            try
            {
                // A fresh page's saved settings give the defaults; the given pairs override them,
                // each keeping the type of its default.
                ActivitySettingsPartData data = LoadPage().PersistSettings();
                // --view only picks the mode further down, so it is not a setting pair.
                foreach (string pair in args.Where(a => a != "--view"))
                {
                    int equals = pair.IndexOf('=');
                    // Below 1 means there is no '=' or the key is empty, as in "=x". The split is
                    // at the first '=', so a value may hold more of them.
                    if (equals < 1)
                    {
                        throw new ArgumentException("expected dataKey=value: " + pair);
                    }
                    string key = pair.Substring(0, equals), value = pair.Substring(equals + 1);
                    // A key whose default is a bool goes through bool.Parse, so "true" or "False"
                    // work but "yes" throws; every other value stays a string.
                    data[key] = data[key] is bool ? (object)bool.Parse(value) : value;
                }
                // A second fresh page takes the edited data, so the settings reach it only through
                // PersistSettings and RestoreSettings.
                ActivitySettingsPart page = LoadPage();
                page.RestoreSettings(data);

                var activity = page.GenerateActivityOnWorkflow(new SequentialWorkflow());
                Console.WriteLine("Activity " + activity.GetType().FullName + ":");
                foreach (var property in activity.GetType().GetProperties())
                {
                    Console.WriteLine("  " + property.Name + " = " + property.GetValue(activity, null));
                }

                // A third page reads the generated activity back, so the saved settings printed
                // below show what survives the round trip from data to activity to page.
                ActivitySettingsPart loaded = LoadPage();
                loaded.LoadActivitySettings(activity);
                Console.WriteLine("Saved settings:");
                foreach (DictionaryEntry entry in loaded.PersistSettings())
                {
                    Console.WriteLine("  " + entry.Key + " = " + entry.Value);
                }

                // The mode is set before rendering, so the HTML shows either the view form or the
                // edit form.
                loaded.SwitchMode(args.Contains("--view") ? ActivitySettingsPartMode.View : ActivitySettingsPartMode.Edit);
                Console.WriteLine("Title: " + loaded.Title);
                // Written to the current directory, replacing any file of that name.
                string html = Path.GetFullPath("PowershellActivitySettings.html");
                using (var file = new StreamWriter(html))
                {
                    loaded.RenderControl(new HtmlTextWriter(file));
                }
                Console.WriteLine("Page: " + html);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("failed: " + ex.Message);
                return 1;
            }
        }
    }
}
