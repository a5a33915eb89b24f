/*
 * Two structs of string constants feed the settings form. myToolTip supplies hover text and
 * myDefaultValues supplies the initial content of the text boxes; CreateChildControls passes both
 * to AddTableRowTextBox. Neither struct has instance members, and both are reached only through
 * their constants.
 */
using System;

namespace WebUI
{
    /// <summary>
    /// myToolTip
    /// string to be shown on form when hoovering above a control
    /// </summary>
    internal struct myToolTip
    {
        public const string activityName = "The name of the activity, will be used in eventlog";
        public const string readResourceActorIDParameter = "Used to specify the actorID to use for reading a resource";
        public const string readResourceIDParameter = "Used to specify witch resource to read from, If not specified the default from current request is used";

        public const string remoteServerName = "Specify the servername on witch the powershell should be executed on, if not specified local execution is used";
        public const string PSCredentialUserName = "Specifies a powershell credential username";
        public const string PSCredentialPassword = "Specifies a powershell credential password";
        public const string UserName = "Specifies a remote username";
        public const string UserPassword = "Specifies a remote password";

        public const string powershellCmdLetPlugins = "Specify powershell plugins to be used by script.";
        public const string powershellCmdLetScript = "Enter the powershell cmdlet script.";
        public const string powershellParameters = "Syntax : {Parametername} [//Target|RequestCreate|RequestInsert|RequestRemove|RequestModify|Environment/Attribute|Value] or [//Credentials/UserName|UserDomain|Password]";

        /// <summary>
        /// Tooltips pass through AddTableRowTextBox unchanged, so these long syntax lines appear in
        /// full on hover.
        /// </summary>
        public const string updateResourceActorIDParameter = "Syntax : {PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}] Enter the workflow actorID guid to use for updating resources, Enter blank to use current requestor.";
        public const string updateResourceIDParameter = "Syntax : {PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}], Used to select witch target resource should be updated, Enter blank to use current target.";
        public const string updateResourceAttributeParameters = "Syntax : {PS ParameterName} | GUID | [//Target|WorkflowData|TargetInsert|TargetRemove|TargetSet/{AttributeName}], Used to select witch target resource should be updated, Enter blank to use current target.";

        public const string eventLogName = "Specify Eventlog name to write eventlog entries into";
        public const string AuthenticationMechanism = "Select AuthenticationMechanism to use for remote logon";

    }
    /// <summary>
    /// myDefaultValues
    /// string values to inited Textboxes
    /// </summary>
    internal struct myDefaultValues
    {
        /// <summary>
        /// Each default begins with ';' and goes into its box as real text, not as a placeholder.
        /// If the user leaves it alone, the same string is saved and copied into the activity.
        /// </summary>
        public const string activityName = ";Specify the name of the activity";
        public const string readResourceActorID = ";Blank for current actor | {guid} | [//WorkflowData/{AttributeName}]";
        public const string readResourceIDParameter = ";Blank for current target | {guid} | WorkflowData/{AttributeName}]";

        public const string remoteServerName = ";Specify remote server for remote execution or leave blank for local server.";
        /// <summary>
        /// The UserName and PSCredentialUsername defaults also serve as the tooltips of their rows,
        /// in place of the matching myToolTip entries.
        /// </summary>
        public const string UserName = ";Specify the remote domain account (Remote powershell only).";
        public const string PSCredentialUsername = ";Specify the domain account (Powershell credentials only).";
 
        public const string powershellCmdLetPlugins = ";Enter the powershell plugins to use.";
        /// <summary>
        /// CreateChildControls turns each "/n" into Environment.NewLine, so this string shows as
        /// seven lines in the script box, each beginning with ';'.
        /// </summary>
        public const string powershellCmdLetScript = ";Enter the powershell cmdlet script./n;PARAM($FirstName,$LastName)/n;/n;$Result = @{}/n;$Result.Add('DisplayName',$FirstName + ',' +$LastName)/n;/n;$Result";
        public const string powershellParameters = ";Specify the parameters for the powershell cmdlet script example:[//Target/FirstName], [RequestInsert/Roles], [//RequestCreate/LastName], [//Environment/Computername]";

        public const string updateResourceActorID = ";Blank for current actor | {guid} | [//WorkflowData/{AttributeName}]";
        public const string updateResourceID = ";{PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}]";
        public const string updateResourceAttributeParameters = ";{PS ParameterName} | GUID | [//Target|WorkflowData|RequestInsert|RequestRemove/{AttributeName}]";
        
        public const string eventLogName = ";{FIM.Powershell.Extensions}";

        /// <summary>
        /// This is the same text as the first AuthenticationMechanisms entry, which AddDropdownList
        /// preselects.
        /// </summary>
        public const string AuthenticationMechanism = "Default";
    }
}
