/*
 * Entry point: creates the controller, then blocks inside Run.
 */
namespace Managed_Voice_Controls
{
    static class Program
    {
        static void Main()
        {
            ManagedVoiceControls mvc = new ManagedVoiceControls();
            mvc.Run();
        }
    }
}
