/*
 * Carries the PowerShell activity's settings as plain auto-properties with no logic of their own.
 * The web settings part fills every one of them when it builds the activity, and reads every one
 * back when it loads the activity into its form.
 */
using System.Workflow.ComponentModel;

namespace FIMActivitiesLibrary
{
    /// <summary>
    /// The PowerShell workflow activity as its settings page configures it.
    /// </summary>
    public class PowershellActivity : Activity
    {
        public bool enableActivity { get; set; }
        public string activityName { get; set; }
        public string targetUpdateParameters { get; set; }
        public string powershellParameters { get; set; }
        public string ReadTargetActorID { get; set; }
        public string ActorID_Update { get; set; }
        public string PowershellCmdLetScript { get; set; }
        public string powershellCmdLetPlugins { get; set; }
        public string RemoteServer { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string PSCredentialUserName { get; set; }
        public string PSCredentialPassword { get; set; }
        public string readTargetResourceIdParameter { get; set; }
        public string updateTargetResourceIdParameter { get; set; }
        /// <summary>
        /// Holds the selected position in the logging drop-down, from 0 for no logging up to 4 for
        /// debug, rather than the entry text.
        /// </summary>
        public int loggingLevel { get; set; }
        public string eventLogName { get; set; }
        public string AuthenticationMechanism { get; set; }
    }
}
