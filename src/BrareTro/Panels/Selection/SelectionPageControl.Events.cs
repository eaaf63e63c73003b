namespace BrareTro.Panels.Selection
{
    // Inventor's selection and document events, attached once for the control's life and detached when
    // the shell disposes it (a page's control is made anew each time the page opens).
    sealed partial class SelectionPageControl
    {
        void HookInventorEvents()
        {
            if (_eventsHooked)
                return;

            Cad.InventorEvents.Follow(_application, true, OnSelect, OnUnSelect, OnActivateDocument);
            _eventsHooked = true;
        }

        void UnhookInventorEvents()
        {
            if (!_eventsHooked)
                return;

            Cad.InventorEvents.Follow(_application, false, OnSelect, OnUnSelect, OnActivateDocument);
            _eventsHooked = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnhookInventorEvents();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
