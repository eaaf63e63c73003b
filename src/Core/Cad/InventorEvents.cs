using Inventor;

namespace BrareTro.Cad
{
    /// <summary>
    /// The selection and document events a page follows: Inventor's OnSelect and OnUnSelect and the
    /// application's OnActivateDocument, attached or detached together.
    /// </summary>
    internal static class InventorEvents
    {
        public static void Follow(Inventor.Application application, bool on,
            UserInputEventsSink_OnSelectEventHandler onSelect,
            UserInputEventsSink_OnUnSelectEventHandler onUnSelect,
            ApplicationEventsSink_OnActivateDocumentEventHandler onActivateDocument)
        {
            UserInputEvents input = application.CommandManager.UserInputEvents;
            ApplicationEvents events = application.ApplicationEvents;
            if (on)
            {
                input.OnSelect += onSelect;
                input.OnUnSelect += onUnSelect;
                events.OnActivateDocument += onActivateDocument;
            }
            else
            {
                input.OnSelect -= onSelect;
                input.OnUnSelect -= onUnSelect;
                events.OnActivateDocument -= onActivateDocument;
            }
        }
    }
}
