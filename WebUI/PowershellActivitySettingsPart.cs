/*
 * Builds the settings form for the PowerShell workflow activity and moves its values in two
 * directions. CreateChildControls lays out one table row per setting and gives each input the ID
 * held in a txt* or checkbox* constant. Every getter and setter later finds its control by that
 * ID, so the controls must exist before any of them run. GenerateActivityOnWorkflow copies the
 * inputs into a new PowershellActivity, and LoadActivitySettings copies them back. PersistSettings
 * and RestoreSettings do the same with an ActivitySettingsPartData bag keyed by the data*
 * constants.
 */
using System;
using System.Collections;
using System.Workflow.ComponentModel;
using System.Web.UI.WebControls;
using System.Drawing;

using Microsoft.ResourceManagement.Workflow.Activities;
using Microsoft.IdentityManagement.WebUI.Controls;

using FIMActivitiesLibrary;

namespace WebUI
{
    // Private God Class To Avoid Outside Entry Points
    internal class PowershellActivitySettingsPart : ActivitySettingsPart
    {
        #region Control IDs

        /// <summary>
        /// Each setting has a pair of strings: the control ID that FindControl looks up, and the
        /// key in the persisted data bag. The ID must stay identical on the creating side and the
        /// reading side, and must be unique within the part.
        /// </summary>
        private const string checkboxEnableActivity = "checkboxEnableActivity";
        private const string dataEnableActivity = "dataEnableActivity";

        private const string txtActivityName = "txtActivityName";
        private const string dataActivityName = "dataActivityName";

        private const string txtPowershellParameters = "txtPowershellParameters";
        private const string dataPowershellParameters = "dataPowershellParameters";

        private const string txtTargetUpdateParameters = "txtTargetUpdateParameters";
        private const string dataTargetUpdateParameters = "dataTargetUpdateParameters";

        private const string txtReadTargetActorID = "txtReadTargetActorID";
        private const string dataReadTargetActorID = "dataReadTargetActorID";

        private const string txtActorID_Update = "txtActorID_Update";
        private const string dataActorID_Update = "dataActorID_Update";

        private const string txtPowershellCmdLetScript = "txtPowershellCmdLetScript";
        private const string dataPowershellCmdLetScript = "dataPowershellCmdLetScript";

        private const string txtPowershellCmdLetFile = "txtPowershellCmdLetFile";
        private const string dataPowershellCmdLetFile = "dataPowershellCmdLetFile";

        /// <summary>
        /// Lookups go by the string value and not by the constant's name. Renaming the constant
        /// changes nothing, but changing the string changes which control and which stored key are
        /// used.
        /// </summary>
        private const string txtPowershellCmdLetPlugins = "txtPowershellPlugins";
        private const string dataPowershellCmdLetPlugins = "dataPowershellPlugins";

        private const string txtRemoteServer = "txtRemoteServer";
        private const string dataRemoteServer = "dataRemoteServer";

        private const string txtUserName = "txtUserName";
        private const string dataUserName = "dataUserName";

        private const string txtUserPassword = "txtUserPassword";
        private const string dataUserPassword = "dataUserPassword";

        private const string txtPSCredentialUserName = "txtPSCredentialUserName";
        private const string dataPSCredentialUserName = "dataPSCredentialUserName";

        private const string txtPSCredentialPassword = "txtPSCredentialPassword";
        private const string dataPSCredentialPassword = "dataPSCredentialPassword";

        /// <summary>
        /// The read and update resource-ID strings differ only by the word "Read", so swapping them
        /// would cross the two fields.
        /// </summary>
        private const string txtReadTargetResourceIdParameter = "txtTargetResourceIdReadParameter";
        private const string dataReadTargetResourceIdParameter = "dataTargetResourceIdReadParameter";

        private const string txtUpdateTargetResourceIdParameter = "txtTargetResourceIdParameter";
        private const string dataUpdateTargetResourceIdParameter = "dataTargetResourceIdParameter";
 
        private const string txtLoggingLevel = "txtLoggingLevel";
        private const string dataLoggingLevel = "dataLoggingLevel";

        private const string txteventLogName = "txteventLogName";
        private const string dataeventLogName = "dataeventLogName";

        private const string txtAuthenticationMechanism = "txtAuthenticationMechanism";
        private const string dataAuthenticationMechanism = "dataAuthenticationMechanism";
        private const string txtExecutionMode = "txtExecutionMode";
        private const string dataExecutionMode = "dataExecutionMode";


        #endregion

        #region Dropdown options

        /// <summary>
        /// Entry order equals the level number, so list position 2 is "2 - Medium logging". The
        /// activity receives this position as its loggingLevel, while the persisted data keeps the
        /// full text.
        /// </summary>
        static private ArrayList loggingLevels = new ArrayList(new string[] { "0 - No logging", "1 - Minimum logging", "2 - Medium logging", "3 - High logging", "4 - Debug" });
        static private ArrayList errorRetryOption = new ArrayList(new string[] { "Create runspace", "Create runspace, Execute powershell", "Create runspace, Powershell retry response" });
        /// <summary>
        /// These values are stored and restored as text in both directions, so each entry must keep
        /// its spelling. The names match members of PowerShell's AuthenticationMechanism
        /// enumeration, and "Default" is the one preselected.
        /// </summary>
        static private ArrayList AuthenticationMechanisms = new ArrayList(new string[] { "Default", "Credssp", "Basic", "Digest", "Kerberos", "Negotiate", "NegotiateWithImplicitCredential" });


        #endregion

        #region Implementation Part interface methods

        /// <summary>
        /// GenerateActivityOnWorkflow
        /// </summary>
        /// <param name="workflow"></param>
        /// <returns></returns>
        public override Activity GenerateActivityOnWorkflow(SequentialWorkflow workflow)
        {
            // ValidateInputs in this class always returns true, so this null return is not taken.
            // A real check added there would stop the activity from being built.
            if (!ValidateInputs()) return null;

            // Each property is read from its control as the user left it. A text box the user
            // never touched still holds its default text from myDefaultValues, and that text is
            // copied into the activity.
            var myActivity = new PowershellActivity();
            myActivity.enableActivity = GetCheckBox(checkboxEnableActivity);
            myActivity.activityName = GetText(txtActivityName);
            myActivity.targetUpdateParameters = GetText(txtTargetUpdateParameters);
            myActivity.powershellParameters = GetText(txtPowershellParameters);
            myActivity.ReadTargetActorID = GetText(txtReadTargetActorID);
            myActivity.ActorID_Update = GetText(txtActorID_Update);
            myActivity.PowershellCmdLetScript = GetText(txtPowershellCmdLetScript);
            myActivity.powershellCmdLetPlugins = GetText(txtPowershellCmdLetPlugins);
            myActivity.RemoteServer = GetText(txtRemoteServer);
            myActivity.UserName = GetText(txtUserName);
            myActivity.UserPassword = GetText(txtUserPassword);
            myActivity.PSCredentialUserName = GetText(txtPSCredentialUserName);
            myActivity.PSCredentialPassword = GetText(txtPSCredentialPassword);
            myActivity.readTargetResourceIdParameter = GetText(txtReadTargetResourceIdParameter);
            myActivity.updateTargetResourceIdParameter = GetText(txtUpdateTargetResourceIdParameter);
            // Logging is stored here as the selected position, 0 to 4, while PersistSettings
            // writes the item text instead. Both forms name the same entry because each entry's
            // position matches its number prefix.
            myActivity.loggingLevel = GetDropDownListSelectedIndex(txtLoggingLevel);
            myActivity.eventLogName = GetText(txteventLogName);
            // Authentication is stored as the selected item's text, for example "Kerberos", not as
            // a position.
            myActivity.AuthenticationMechanism = GetDropDownListText(txtAuthenticationMechanism);
            return myActivity;
        }

        /// <summary>
        /// LoadActivitySettings
        /// </summary>
        /// <param name="activity"></param>
        public override void LoadActivitySettings(Activity activity)
        {
            // The direct cast throws InvalidCastException for any other activity type, so the null
            // test below only catches a null argument.
            var myActivity = (PowershellActivity)activity;
            if (myActivity != null)
            {
                // This loads the same 18 fields that GenerateActivityOnWorkflow writes, so
                // building the activity and then loading it round-trips the form.
                SetCheckBox(checkboxEnableActivity, myActivity.enableActivity);
                SetText(txtActivityName, myActivity.activityName);
                SetText(txtTargetUpdateParameters, myActivity.targetUpdateParameters);
                SetText(txtUpdateTargetResourceIdParameter, myActivity.updateTargetResourceIdParameter);
                SetText(txtPowershellParameters, myActivity.powershellParameters);
                SetText(txtReadTargetActorID, myActivity.ReadTargetActorID);
                SetText(txtActorID_Update, myActivity.ActorID_Update);
                SetText(txtPowershellCmdLetScript, myActivity.PowershellCmdLetScript);
                SetText(txtPowershellCmdLetPlugins, myActivity.powershellCmdLetPlugins);
                SetText(txtRemoteServer, myActivity.RemoteServer);
                SetText(txtUserName, myActivity.UserName);
                SetText(txtUserPassword, myActivity.UserPassword);
                SetText(txtPSCredentialUserName, myActivity.PSCredentialUserName);
                SetText(txtPSCredentialPassword, myActivity.PSCredentialPassword);
                SetText(txtReadTargetResourceIdParameter, myActivity.readTargetResourceIdParameter);
                // The stored index is applied as is, so it must fall within the five logging
                // entries, 0 to 4.
                SetDropDownListIndex(txtLoggingLevel, myActivity.loggingLevel);
                SetText(txteventLogName, myActivity.eventLogName);
                SetDropDownListText(txtAuthenticationMechanism, myActivity.AuthenticationMechanism);
            }
        }

        /// <summary>
        /// PersistSettings
        /// </summary>
        /// <returns></returns>
        public override ActivitySettingsPartData PersistSettings()
        {
            // The bag holds the same 18 settings as the activity, keyed by the data* constants.
            // RestoreSettings reads each key back with a cast that matches the type written here:
            // bool for the check box and string for the rest.
            ActivitySettingsPartData data = new ActivitySettingsPartData();
            data[dataEnableActivity] = GetCheckBox(checkboxEnableActivity);
            data[dataActivityName] = GetText(txtActivityName);
            data[dataTargetUpdateParameters] = GetText(txtTargetUpdateParameters);
            data[dataUpdateTargetResourceIdParameter] = GetText(txtUpdateTargetResourceIdParameter);
            data[dataPowershellParameters] = GetText(txtPowershellParameters);
            data[dataReadTargetActorID] = GetText(txtReadTargetActorID);
            data[dataActorID_Update] = GetText(txtActorID_Update);
            data[dataPowershellCmdLetScript] = GetText(txtPowershellCmdLetScript);
            data[dataPowershellCmdLetPlugins] = GetText(txtPowershellCmdLetPlugins);
            data[dataRemoteServer] = GetText(txtRemoteServer);
            data[dataUserName] = GetText(txtUserName);
            data[dataUserPassword] = GetText(txtUserPassword);
            data[dataPSCredentialUserName] = GetText(txtPSCredentialUserName);
            data[dataPSCredentialPassword] = GetText(txtPSCredentialPassword);
            data[dataReadTargetResourceIdParameter] = GetText(txtReadTargetResourceIdParameter);
            // Unlike GenerateActivityOnWorkflow, this saves logging as the entry text, for example
            // "3 - High logging". RestoreSettings then selects the entry by that text.
            data[dataLoggingLevel] = GetDropDownListText(txtLoggingLevel);
            data[dataeventLogName] = GetText(txteventLogName);
            data[dataAuthenticationMechanism] = GetDropDownListText(txtAuthenticationMechanism);

            return data;
        }

        /// <summary>
        /// RestoreSettings
        /// </summary>
        /// <param name="data"></param>
        public override void RestoreSettings(ActivitySettingsPartData data)
        {
            // A null bag leaves every control at its current value.
            if (data != null)
            {
                // Every key written by PersistSettings must be present with its original type. The
                // enable flag is unboxed to bool and the rest are cast to string, so a bag from
                // any other source must match this shape.
                SetCheckBox(checkboxEnableActivity, (bool)data[dataEnableActivity]);
                SetText(txtActivityName, (string)data[dataActivityName]);
                SetText(txtTargetUpdateParameters, (string)data[dataTargetUpdateParameters]);
                SetText(txtReadTargetResourceIdParameter, (string)data[dataReadTargetResourceIdParameter]);
                SetText(txtUpdateTargetResourceIdParameter, (string)data[dataUpdateTargetResourceIdParameter]);
                SetText(txtPowershellParameters, (string)data[dataPowershellParameters]);
                SetText(txtReadTargetActorID, (string)data[dataReadTargetActorID]);
                SetText(txtActorID_Update, (string)data[dataActorID_Update]);
                SetText(txtPowershellCmdLetScript, (string)data[dataPowershellCmdLetScript]);
                SetText(txtPowershellCmdLetPlugins, (string)data[dataPowershellCmdLetPlugins]);
                SetText(txtRemoteServer, (string)data[dataRemoteServer]);
                SetText(txtUserName, (string)data[dataUserName]);
                SetText(txtUserPassword, (string)data[dataUserPassword]);
                SetText(txtPSCredentialUserName, (string)data[dataPSCredentialUserName]);
                SetText(txtPSCredentialPassword, (string)data[dataPSCredentialPassword]);
                // Selects the logging entry whose text equals the saved string, so the texts in
                // loggingLevels must not change between saving and restoring.
                SetDropDownListText(txtLoggingLevel, (string)data[dataLoggingLevel]);
                SetText(txteventLogName, (string)data[dataeventLogName]);
                SetDropDownListText(txtAuthenticationMechanism, (string)data[dataAuthenticationMechanism]);
            }
        }

        /// <summary>
        /// Title
        /// </summary>
        public override string Title
        {
            get
            {
                // The title reads the activity name box each time it is requested, so it follows
                // the current text. An empty box yields the prefix ending in " - ".
                return "Velvovan Powershell Activity - " + GetText(txtActivityName);
            }
        }

        /// <summary>
        /// SwitchMode
        /// </summary>
        /// <param name="mode"></param>
        public override void SwitchMode(ActivitySettingsPartMode mode)
        {
            // Text boxes are read-only outside Edit mode. The check box and both drop-downs are not
            // changed by this method.
            bool isEditMode = mode == ActivitySettingsPartMode.Edit;

            // The read-only flag is the inverse of edit mode: Edit gives false and any other mode
            // gives true. Each ID listed must exist as a TextBox, because SetTextBoxReadOnlyOption
            // dereferences the found control without a null test.
            SetTextBoxReadOnlyOption(txtTargetUpdateParameters, !isEditMode);
            SetTextBoxReadOnlyOption(txtReadTargetResourceIdParameter, !isEditMode);
            SetTextBoxReadOnlyOption(txtUpdateTargetResourceIdParameter, !isEditMode);
            SetTextBoxReadOnlyOption(txtPowershellParameters, !isEditMode);
            SetTextBoxReadOnlyOption(txtReadTargetActorID, !isEditMode);
            SetTextBoxReadOnlyOption(txtActorID_Update, !isEditMode);
            SetTextBoxReadOnlyOption(txtPowershellCmdLetScript, !isEditMode);
            SetTextBoxReadOnlyOption(txtPowershellCmdLetPlugins, !isEditMode);
            SetTextBoxReadOnlyOption(txtRemoteServer, !isEditMode);
            SetTextBoxReadOnlyOption(txtUserName, !isEditMode);
            SetTextBoxReadOnlyOption(txtUserPassword, !isEditMode);
            SetTextBoxReadOnlyOption(txtPSCredentialUserName, !isEditMode);
            SetTextBoxReadOnlyOption(txtPSCredentialPassword, !isEditMode);
            SetTextBoxReadOnlyOption(txteventLogName, !isEditMode);
        }

        /// <summary>
        /// ValidateInputs
        /// </summary>
        /// <returns></returns>
        public override bool ValidateInputs()
        {
            // This accepts every input, and GenerateActivityOnWorkflow checks this result before
            // it builds anything.
            return true;
        }

        #endregion

        #region Override methods

        /// <summary>
        /// CreateChildControls
        /// </summary>
        protected override void CreateChildControls()
        {
            // One full-width table holds a label cell and an input cell for each setting. Rows
            // appear on the page in the order they are added below.
            Table tbl = new Table();
            tbl.Width = Unit.Percentage(100);
            tbl.BorderWidth = 0;
            tbl.CellPadding = 2;

            // Enable Activity
            tbl.Rows.Add(AddCheckBox("Enable Activity", checkboxEnableActivity, 20, true,"Enables the execution of activity."));
            // Activity name
            tbl.Rows.Add(AddTableRowTextBox("Activity name", txtActivityName, 400, 100, false, myDefaultValues.activityName, false, myToolTip.activityName,Color.Red));
           
            // Read TargetActorID Parameter
            tbl.Rows.Add(AddTableRowTextBox("Read TargetActorID parameter", txtReadTargetActorID, 400, 100, false, myDefaultValues.readResourceActorID, false, myToolTip.readResourceActorIDParameter,Color.White));
            // Read TargetResourceID Parameter
            tbl.Rows.Add(AddTableRowTextBox("Read TargetResourceID parameter", txtReadTargetResourceIdParameter, 400, 100, false, myDefaultValues.readResourceIDParameter, false, myToolTip.readResourceIDParameter, Color.White));
            
            // Remote server
            tbl.Rows.Add(AddTableRowTextBox("Remote server", txtRemoteServer, 400, 100, false, myDefaultValues.remoteServerName, false, myToolTip.remoteServerName,Color.White));
         
           //Remote Authentication 
            tbl.Rows.Add(AddDropdownList("Remote AuthenticationMechanism", txtAuthenticationMechanism, 400, AuthenticationMechanisms));
 
            // credentials
            tbl.Rows.Add(AddTableRowTextBox("User Name", txtUserName, 400, 100, false, myDefaultValues.UserName, false, myDefaultValues.UserName,Color.White));
            // Password rows pass a null default with hideText set to true, so the box starts empty
            // in Password mode. A saved value reaches the box only through SetText, which also
            // writes the value attribute.
            tbl.Rows.Add(AddTableRowTextBox("User Password", txtUserPassword, 400, 100, false, null, true, myToolTip.UserPassword,Color.White));
    
            // powershell credentials
             tbl.Rows.Add(AddTableRowTextBox("PSCredential User Name", txtPSCredentialUserName, 400, 100, false, myDefaultValues.PSCredentialUsername, false, myDefaultValues.PSCredentialUsername,Color.White));
            // As with the remote pair above, the PSCredential user-name row uses its default text
            // as both the initial content and the tooltip, while the password row takes its
            // tooltip from myToolTip.
            tbl.Rows.Add(AddTableRowTextBox("PSCredential User Password", txtPSCredentialPassword, 400, 100, false, null, true, myToolTip.PSCredentialPassword,Color.White));
            
            // powershell parameters
            tbl.Rows.Add(AddTableRowTextBox("Powershell parameters", txtPowershellParameters, 400, 500, true, myDefaultValues.powershellParameters, false, myToolTip.powershellParameters,Color.Red));
            // Powershell script
            tbl.Rows.Add(AddTableRowTextBox("Powershell script", txtPowershellCmdLetScript, 400, 500, true, myDefaultValues.powershellCmdLetScript.Replace("/n", Environment.NewLine), false, myToolTip.powershellCmdLetScript,Color.Red));
            // powershell Plug-ins
            tbl.Rows.Add(AddTableRowTextBox("Powershell plugins", txtPowershellCmdLetPlugins, 400, 100, false, myDefaultValues.powershellCmdLetPlugins, false, myToolTip.powershellCmdLetPlugins,Color.White));

            // UpdateTargetActorID Parameter
            tbl.Rows.Add(AddTableRowTextBox("UpdateTargetActorID parameter", txtActorID_Update, 400, 100, false, myDefaultValues.updateResourceActorID, false, myToolTip.updateResourceActorIDParameter,Color.White));
            // UpdateTargetResourceID Parameter
            tbl.Rows.Add(AddTableRowTextBox("UpdateTargetResourceID parameter", txtUpdateTargetResourceIdParameter, 400, 100, false, myDefaultValues.updateResourceID, false, myToolTip.updateResourceIDParameter,Color.White));
            // Update Resource Parameters
            tbl.Rows.Add(AddTableRowTextBox("Update Target Parameters", txtTargetUpdateParameters, 400, 500, true, myDefaultValues.updateResourceAttributeParameters, false, myToolTip.updateResourceAttributeParameters,Color.White));
            
            // Logging level
            tbl.Rows.Add(AddDropdownList("Logging level", txtLoggingLevel, 400, loggingLevels));
            // Event log name
            tbl.Rows.Add(AddTableRowTextBox("Eventlog Name", txteventLogName, 400, 100, false, myDefaultValues.eventLogName, false, myToolTip.eventLogName,Color.White));

            // The table joins Controls before base.CreateChildControls runs. From here on,
            // FindControl can locate every ID that the getters and setters use.
            Controls.Add(tbl);
            base.CreateChildControls();
        }

        #endregion

        #region Private Helper Members

        /// <summary>
        /// AddCheckBox
        /// </summary>
        /// <param name="labelText"></param>
        /// <param name="controlID"></param>
        /// <param name="width"></param>
        /// <param name="value"></param>
        /// <param name="toolTip"></param>
        /// <returns></returns>
        private TableRow AddCheckBox(string labelText, string controlID, int width, bool value, string toolTip)
        {
            // Builds a two-cell row with the label on the left and, on the right, the check box
            // with the given ID, initial state and width. CreateChildControls passes true, so
            // Enable Activity starts checked.
            TableRow newRow = new TableRow();
            TableCell newLabelCell = new TableCell();
            TableCell newTextCell = new TableCell();
            Label newLabel = new Label();
            CheckBox newCheckBox = new CheckBox();
            // The tooltip goes on the input cell rather than on the check box, so hovering
            // anywhere in that cell shows it. A null tooltip leaves none.
            if (toolTip != null)
            {
                newTextCell.ToolTip = toolTip;
            }

            newLabelCell.HorizontalAlign = HorizontalAlign.Left;

            newLabel.Text = labelText;
            newLabel.CssClass = LabelCssClass;
            newLabelCell.Controls.Add(newLabel);

            newCheckBox.ID = controlID;
            // The check box takes TextBoxCssClass, the same class that the text boxes and
            // drop-downs use.
            newCheckBox.CssClass = TextBoxCssClass;
            newCheckBox.Checked = value;
            newCheckBox.Width = width;
            newTextCell.Controls.Add(newCheckBox);
            
            newRow.Cells.Add(newLabelCell);
            newRow.Cells.Add(newTextCell);
            
            return newRow;
        }


        /// <summary>
        /// AddTableRowTextBox
        /// </summary>
        /// <param name="labelText"></param>
        /// <param name="controlID"></param>
        /// <param name="width"></param>
        /// <param name="maxLength"></param>
        /// <param name="multiLine"></param>
        /// <param name="defaultValue"></param>
        /// <param name="hideText"></param>
        /// <param name="toolTip"></param>
        /// <returns></returns>
        private System.Web.UI.WebControls.TableRow AddTableRowTextBox(string labelText, string controlID, int width, int maxLength, bool multiLine, string defaultValue, bool hideText, string toolTip, Color borderColor)
        {
            System.Web.UI.WebControls.TableRow newRow = new System.Web.UI.WebControls.TableRow();
            System.Web.UI.WebControls.TableCell newLabelCell = new System.Web.UI.WebControls.TableCell();
            System.Web.UI.WebControls.TableCell newTextCell = new System.Web.UI.WebControls.TableCell();
            System.Web.UI.WebControls.Label newLabel = new System.Web.UI.WebControls.Label();
            System.Web.UI.WebControls.TextBox newTextBox = new System.Web.UI.WebControls.TextBox();

            // A null or empty tooltip is skipped, which leaves the text box without one.
            if (!String.IsNullOrEmpty(toolTip))
                newTextBox.ToolTip = toolTip;
            // Password mode is set before the multi-line check, so if both flags were true the
            // MultiLine mode set later would replace it. None of the current rows passes both
            // flags.
            if (hideText)
                newTextBox.TextMode = System.Web.UI.WebControls.TextBoxMode.Password;

            // Newline characters in the label become HTML line breaks. None of the current labels
            // contains one.
            newLabel.Text = labelText.Replace("\n", "<br>");
            newLabel.CssClass = LabelCssClass;
            newLabelCell.Controls.Add(newLabel);

            newTextBox.ID = controlID;
            newTextBox.CssClass = TextBoxCssClass;
            // A null or empty default leaves the box empty. Any other default becomes real text,
            // which is posted back and read by GetText just like user input.
            if (!String.IsNullOrEmpty(defaultValue))
                newTextBox.Text = defaultValue;
            newTextBox.MaxLength = maxLength;
            newTextBox.Width = width;
            // Red marks the name, parameters and script rows.
            newTextBox.BorderColor = borderColor;
            
            if (multiLine)
            {
                newTextBox.TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine;
                // Height grows by one row for each 60 characters of the limit, plus one, capped at
                // six. For example, maxLength 500 gives 560 / 60 = 9, which is capped to 6, and a
                // limit of 100 would give 160 / 60 = 2.
                newTextBox.Rows = Math.Min(6, (maxLength + 60) / 60);
                newTextBox.Wrap = true;
            }
            newTextCell.Controls.Add(newTextBox);

            newRow.Cells.Add(newLabelCell);
            newRow.Cells.Add(newTextCell);

            return newRow;
        }


        /// <summary>
        /// AddDropdownList
        /// </summary>
        /// <param name="labelText"></param>
        /// <param name="controlID"></param>
        /// <param name="width"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private System.Web.UI.WebControls.TableRow AddDropdownList(string labelText, string controlID, int width, ArrayList values)
        {
            // Builds a row with a label and a drop-down whose items come from the given list in
            // order. Each item is added as a string, so its text and its value are the same.
            System.Web.UI.WebControls.TableRow newRow = new System.Web.UI.WebControls.TableRow();
            System.Web.UI.WebControls.TableCell newLabelCell = new System.Web.UI.WebControls.TableCell();
            System.Web.UI.WebControls.TableCell newTextCell = new System.Web.UI.WebControls.TableCell();
            System.Web.UI.WebControls.Label newLabel = new System.Web.UI.WebControls.Label();
            System.Web.UI.WebControls.DropDownList newDropdown = new System.Web.UI.WebControls.DropDownList();

            newLabel.Text = labelText;
            newLabel.CssClass = LabelCssClass;
            newLabelCell.Controls.Add(newLabel);

            newDropdown.ID = controlID;
            newDropdown.CssClass = TextBoxCssClass;
            newDropdown.Width = width;

            foreach(string value in values)
            {
                newDropdown.Items.Add(value);
            }
            // The first entry is preselected, so logging starts at "0 - No logging" and
            // authentication at "Default" until a load or restore changes them.
            newDropdown.SelectedIndex = 0;
            newTextCell.Controls.Add(newDropdown);

            newRow.Cells.Add(newLabelCell);
            newRow.Cells.Add(newTextCell);

            return newRow;
        }

        /// <summary>
        /// GetText
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <returns></returns>
        private string GetText(string textBoxID)
        {
            // The result of FindControl is used without a null test, so an unknown ID or a control
            // of another type fails here. CreateChildControls must already have run.
            TextBox tb = (TextBox)FindControl(textBoxID);
            // Null and empty text both come back as String.Empty, so callers never receive null
            // from this method.
            if (!String.IsNullOrEmpty(tb.Text)) return tb.Text;
            return String.Empty;
        }

        /// <summary>
        /// SetText
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <param name="text"></param>
        private void SetText(string textBoxID, string text)
        {
            // Setting a null text leaves the box empty, and GetText then returns String.Empty for
            // it.
            TextBox tb = (TextBox)FindControl(textBoxID);
            if (tb != null)
            {
                tb.Text = text;
                // A password box does not render its text, so the value is written out for the
                // browser to post back; otherwise saving without retyping would clear it.
                if (tb.TextMode == TextBoxMode.Password) tb.Attributes["value"] = text;
            } else tb.Text = "";
        }


        /// <summary>
        /// GetCheckBox
        /// </summary>
        /// <param name="CheckBoxID"></param>
        /// <returns></returns>
        private bool GetCheckBox(string CheckBoxID)
        {
            // The result is read without a null test, so a check box with this ID must already
            // exist.
            CheckBox tb = (CheckBox)FindControl(CheckBoxID);
            return tb.Checked;
        }

        /// <summary>
        /// SetCheckBox
        /// </summary>
        /// <param name="CheckBoxID"></param>
        /// <param name="Checked"></param>
        private void SetCheckBox(string CheckBoxID, bool Checked)
        {
            // The state set here is what GetCheckBox returns on the next build or save.
            CheckBox tb = (CheckBox)FindControl(CheckBoxID);
            if (tb != null)
            {
                tb.Checked = Checked;
            }
            else
            {
                tb.Checked = false;
            }
        }

        /// <summary>
        /// SetTextBoxReadOnlyOption
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <param name="readOnly"></param>
        private void SetTextBoxReadOnlyOption(string textBoxID, bool readOnly)
        {
            TextBox tb = (TextBox)FindControl(textBoxID);
            // A read-only TextBox keeps its view-state text and ignores posted changes on the
            // server, so GetText still returns the value that was loaded.
            tb.ReadOnly = readOnly;
        }

        /// <summary>
        /// GetDropDownListText
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <returns></returns>
        private string GetDropDownListText(string textBoxID)
        {
            DropDownList tb = (DropDownList)FindControl(textBoxID);
            // Returns the selected item's value. Because the items were added as plain strings,
            // this equals the visible text, for example "Negotiate".
            return tb.Text;
        }

        /// <summary>
        /// GetDropDownListSelectedIndex
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <returns></returns>
        private int GetDropDownListSelectedIndex(string textBoxID)
        {
            DropDownList tb = (DropDownList)FindControl(textBoxID);
            // Returns the zero-based position of the selection, which is 0 to 4 for the logging
            // list.
            return tb.SelectedIndex;
        }

        /// <summary>
        /// SetDropDownListText
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <param name="text"></param>
        private void SetDropDownListText(string textBoxID, string text)
        {
            DropDownList tb = (DropDownList)FindControl(textBoxID);
            if (tb != null)
            {
                // Setting Text selects the item whose value matches, so the string must be one of
                // the list entries, such as a value earlier returned by GetDropDownListText.
                tb.Text = text;
            }
            else
            {
                tb.Text = "";
            }
        }

        /// <summary>
        /// SetDropDownListIndex
        /// </summary>
        /// <param name="textBoxID"></param>
        /// <param name="index"></param>
        private void SetDropDownListIndex(string textBoxID, int index)
        {
            DropDownList tb = (DropDownList)FindControl(textBoxID);
            if (tb != null)
            {
                // Unlike the other setters, this one simply passes over a missing drop-down. The
                // index must lie within the list's entries.
                tb.SelectedIndex = index;
            }
        }


        #endregion
    }
}
