// Stand-ins for the FIM Portal's WebUI controls: the base of a workflow activity's settings page,
// the saved settings (values by key, in the order saved; a missing key gives null) and the page's
// modes. The portal that hosts the page is not here.
using System.Collections.Specialized;
using System.Web.UI.WebControls;
using System.Workflow.ComponentModel;
using Microsoft.ResourceManagement.Workflow.Activities;

namespace Microsoft.IdentityManagement.WebUI.Controls
{
    public enum ActivitySettingsPartMode { View, Edit }

    public class ActivitySettingsPartData : OrderedDictionary
    {
    }

    public abstract class ActivitySettingsPart : CompositeControl
    {
        public string LabelCssClass { get; set; }
        public string TextBoxCssClass { get; set; }

        public abstract string Title { get; }
        public abstract Activity GenerateActivityOnWorkflow(SequentialWorkflow workflow);
        public abstract void LoadActivitySettings(Activity activity);
        public abstract ActivitySettingsPartData PersistSettings();
        public abstract void RestoreSettings(ActivitySettingsPartData data);
        public abstract void SwitchMode(ActivitySettingsPartMode mode);
        public abstract bool ValidateInputs();
    }
}
