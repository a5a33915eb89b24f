/*
 * Loads the activity settings page by type name and checks its form against the PowershellActivity
 * it configures. SavedAs pairs each activity text property with its settings key. Settings fills
 * every such key plus the checkbox and two drop-downs, so that RestoreSettings, PersistSettings,
 * GenerateActivityOnWorkflow and LoadActivitySettings can be compared field by field. A password
 * test renders the page to HTML and posts its inputs back into a fresh page.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using FIMActivitiesLibrary;
using Microsoft.IdentityManagement.WebUI.Controls;
using Microsoft.ResourceManagement.Workflow.Activities;
using Xunit;

namespace WebUI.Tests
{
    // The settings page loaded by type name, as the portal does, under Mono.
    public class SettingsPartTests
    {
        // Each text property of the activity and the key under which the page saves it.
        private static readonly Dictionary<string, string> SavedAs = new Dictionary<string, string>
        {
            { "activityName", "dataActivityName" }, { "targetUpdateParameters", "dataTargetUpdateParameters" },
            { "powershellParameters", "dataPowershellParameters" }, { "ReadTargetActorID", "dataReadTargetActorID" },
            { "ActorID_Update", "dataActorID_Update" }, { "PowershellCmdLetScript", "dataPowershellCmdLetScript" },
            { "powershellCmdLetPlugins", "dataPowershellPlugins" }, { "RemoteServer", "dataRemoteServer" },
            { "UserName", "dataUserName" }, { "UserPassword", "dataUserPassword" },
            { "PSCredentialUserName", "dataPSCredentialUserName" }, { "PSCredentialPassword", "dataPSCredentialPassword" },
            { "readTargetResourceIdParameter", "dataTargetResourceIdReadParameter" },
            { "updateTargetResourceIdParameter", "dataTargetResourceIdParameter" }, { "eventLogName", "dataeventLogName" },
        };

        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with a freshly loaded
        /// page.
        /// </summary>
        private readonly ActivitySettingsPart page = PortalHost.Program.LoadPage();

        private static ActivitySettingsPartData Settings()
        {
            // The three non-text fields get values unlike the form's initial ones: the box
            // unchecked and Kerberos instead of Default.
            var data = new ActivitySettingsPartData { { "dataEnableActivity", false }, { "dataLoggingLevel", "3 - High logging" }, { "dataAuthenticationMechanism", "Kerberos" } };
            foreach (string key in SavedAs.Values)
            {
                // Each text key gets its own name plus ' value', so any swapped mapping shows up
                // in the asserts.
                data[key] = key + " value";
            }
            return data;
        }

        [Fact]
        public void TheFormHasEveryControl()
        {
            string[] textBoxes = { "txtActivityName", "txtReadTargetActorID", "txtTargetResourceIdReadParameter", "txtRemoteServer", "txtUserName", "txtUserPassword",
                "txtPSCredentialUserName", "txtPSCredentialPassword", "txtPowershellParameters", "txtPowershellCmdLetScript", "txtPowershellPlugins",
                "txtActorID_Update", "txtTargetResourceIdParameter", "txtTargetUpdateParameters", "txteventLogName" };

            Assert.All(textBoxes, id => Assert.IsType<TextBox>(page.FindControl(id)));
            // A fresh page starts enabled, with five logging levels and Default authentication.
            Assert.True(((CheckBox)page.FindControl("checkboxEnableActivity")).Checked);
            Assert.Equal(5, ((DropDownList)page.FindControl("txtLoggingLevel")).Items.Count);
            Assert.Equal("Default", ((DropDownList)page.FindControl("txtAuthenticationMechanism")).SelectedValue);
        }

        [Fact]
        public void RestoredSettingsPersistUnchanged()
        {
            ActivitySettingsPartData data = Settings();
            page.RestoreSettings(data);

            ActivitySettingsPartData persisted = page.PersistSettings();

            // Comparing counts as well shows that PersistSettings adds no keys beyond those
            // restored.
            Assert.Equal(data.Count, persisted.Count);
            Assert.All(data.Cast<DictionaryEntry>(), entry => Assert.Equal(entry.Value, persisted[entry.Key]));
        }

        [Fact]
        public void GeneratedActivityCarriesEveryField()
        {
            page.RestoreSettings(Settings());

            var activity = (PowershellActivity)page.GenerateActivityOnWorkflow(new SequentialWorkflow());

            Assert.False(activity.enableActivity);
            // The drop-down text maps to the number at its start, so '3 - High logging' becomes 3.
            Assert.Equal(3, activity.loggingLevel);
            Assert.Equal("Kerberos", activity.AuthenticationMechanism);
            // Each property named in SavedAs is read by reflection, so a property that was not
            // copied fails here.
            Assert.All(SavedAs, field => Assert.Equal(field.Value + " value", typeof(PowershellActivity).GetProperty(field.Key).GetValue(activity, null)));
        }

        [Fact]
        public void LoadedActivityShowsInTheForm()
        {
            var activity = new PowershellActivity { enableActivity = false, loggingLevel = 4, AuthenticationMechanism = "Basic" };
            foreach (string property in SavedAs.Keys)
            {
                typeof(PowershellActivity).GetProperty(property).SetValue(activity, property + " text", null);
            }

            page.LoadActivitySettings(activity);
            ActivitySettingsPartData shown = page.PersistSettings();

            Assert.Equal(false, shown["dataEnableActivity"]);
            // In the other direction, level 4 is shown as the item '4 - Debug'.
            Assert.Equal("4 - Debug", shown["dataLoggingLevel"]);
            Assert.Equal("Basic", shown["dataAuthenticationMechanism"]);
            Assert.All(SavedAs, field => Assert.Equal(field.Key + " text", shown[field.Value]));
        }

        [Fact]
        public void StoredPasswordsPostBackWhenNotRetyped()
        {
            page.RestoreSettings(Settings());
            var html = new StringWriter();
            // Rendering gives the HTML a browser would receive. The regexes take name and value
            // from each input tag, and a missing attribute becomes an empty string.
            page.RenderControl(new HtmlTextWriter(html));
            // What the browser posts back: each input's name and value.
            var posted = new NameValueCollection();
            foreach (Match input in Regex.Matches(html.ToString(), "<input[^>]*>"))
            {
                posted[Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value] = Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value;
            }

            // A new page stands in for the next request, and only the two password boxes read the
            // posted data.
            ActivitySettingsPart next = PortalHost.Program.LoadPage();
            foreach (string id in new[] { "txtUserPassword", "txtPSCredentialPassword" })
            {
                var box = (TextBox)next.FindControl(id);
                ((IPostBackDataHandler)box).LoadPostData(box.UniqueID, posted);
            }
            ActivitySettingsPartData saved = next.PersistSettings();

            // The passwords come back unchanged, so the rendered password inputs carried their
            // stored values out and back in.
            Assert.Equal("dataUserPassword value", saved["dataUserPassword"]);
            Assert.Equal("dataPSCredentialPassword value", saved["dataPSCredentialPassword"]);
        }

        [Fact]
        public void TextBoxesAreReadOnlyInViewAndEditableInEdit()
        {
            var remoteServer = (TextBox)page.FindControl("txtRemoteServer");

            // View makes the box read-only, and switching to Edit undoes that on the same control.
            page.SwitchMode(ActivitySettingsPartMode.View);
            Assert.True(remoteServer.ReadOnly);
            page.SwitchMode(ActivitySettingsPartMode.Edit);
            Assert.False(remoteServer.ReadOnly);
        }
    }
}
