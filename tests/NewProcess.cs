using System.Reflection;
using MelriLor.Core;
using MelriLor.Core.Storage;

// The engine stand-in is one static world: tests that run frames must not run in parallel.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game's static stores and configs emptied, as in a new process.</summary>
static class NewProcess
{
    public static void ClearStatics()
    {
        foreach (var (type, field) in new[] { (typeof(KeyValueStorage), "s_values"), (typeof(KeyValueStorage), "OnBeforeFlushed"),
                                              (typeof(ProjectConfig), "s_instance"), (typeof(LocalizationManager), "s_instance") })
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }
}
