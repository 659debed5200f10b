using System.ComponentModel;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// How often updates are searched for. The settings hold the description text, which
    /// EnumHandler maps back to the member.
    /// </summary>
    public enum UpdateCheckerFrequency
    {
        [Description("On Startup")]
        OnStartup,

        [Description("On Detection")]
        OnDetection,

        [Description("Daily")]
        Daily,

        [Description("Never")]
        Never
    }
}
