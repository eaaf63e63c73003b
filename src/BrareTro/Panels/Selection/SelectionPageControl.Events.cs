using INV = Inventor;

namespace BrareTro.Panels.Selection
{
    // Inventor's selection and document events, attached once for the control's life and detached when
    // the shell disposes it (a page's control is made anew each time the page opens).
    sealed partial class SelectionPageControl
    {
        INV.UserInputEvents _userInputEvents;
        INV.ApplicationEvents _applicationEvents;

        void HookInventorEvents()
        {
            if (_eventsHooked)
                return;

            _userInputEvents = _application.CommandManager.UserInputEvents;
            _applicationEvents = _application.ApplicationEvents;
            _userInputEvents.OnSelect += OnSelect;
            _userInputEvents.OnUnSelect += OnUnSelect;
            _applicationEvents.OnActivateDocument += OnActivateDocument;
            _eventsHooked = true;
        }

        void UnhookInventorEvents()
        {
            if (!_eventsHooked)
                return;

            _userInputEvents.OnSelect -= OnSelect;
            _userInputEvents.OnUnSelect -= OnUnSelect;
            _applicationEvents.OnActivateDocument -= OnActivateDocument;
            _userInputEvents = null;
            _applicationEvents = null;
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
