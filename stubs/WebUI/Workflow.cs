// Stand-ins for Windows Workflow's Activity (not in Mono) and the FIM Portal's SequentialWorkflow:
// plain classes that the settings page's activity derives from and is generated on.
namespace System.Workflow.ComponentModel
{
    public class Activity
    {
    }
}

namespace Microsoft.ResourceManagement.Workflow.Activities
{
    public class SequentialWorkflow : System.Workflow.ComponentModel.Activity
    {
    }
}
