// Stand-in for Autodesk Inventor's API: application events and user-input (selection) events.
// The stand-in raises OnActivateDocument when a document is opened visibly or activated, and OnSelect/OnUnSelect
// when the host stand-in selects on the user's behalf.
using System;
using System.Collections.Generic;

namespace Inventor
{
    public enum EventTimingEnum
    {
        kBefore,
        kAfter
    }

    public enum HandlingCodeEnum
    {
        /// <summary>
        /// Only this value is defined in this stub; Inventor's enum also has values for a handled
        /// or a canceled event.
        /// </summary>
        kEventNotHandled
    }

    public enum SelectionDeviceEnum
    {
        kGraphicsWindowSelection
    }

    public delegate void ApplicationEventsSink_OnActivateDocumentEventHandler(
        _Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void UserInputEventsSink_OnSelectEventHandler(
        ObjectsEnumerator JustSelectedEntities, ref ObjectCollection MoreSelectedEntities,
        SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);

    public delegate void UserInputEventsSink_OnUnSelectEventHandler(
        ObjectsEnumerator UnSelectedEntities, SelectionDeviceEnum SelectionDevice,
        Point ModelPosition, Point2d ViewPosition, View View);

    public partial class ApplicationEvents
    {
        internal ApplicationEvents() { }

        public event ApplicationEventsSink_OnActivateDocumentEventHandler OnActivateDocument;

        internal void RaiseActivateDocument(Document document, EventTimingEnum timing)
        {
            ApplicationEventsSink_OnActivateDocumentEventHandler handlers = OnActivateDocument;
            if (handlers == null)
            {
                return;
            }
            foreach (ApplicationEventsSink_OnActivateDocumentEventHandler handler in handlers.GetInvocationList())
            {
                // As in Inventor, a subscriber that throws does not stop the others.
                try
                {
                    HandlingCodeEnum handling;
                    handler(document, timing, new NameValueMap(), out handling);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("OnActivateDocument handler failed: " + ex);
                }
            }
        }
    }

    public partial class CommandManager
    {
        internal CommandManager(Application application)
        {
            Application = application;
            UserInputEvents = new UserInputEvents(application);
        }

        public UserInputEvents UserInputEvents { get; }
    }

    public partial class UserInputEvents
    {
        private readonly Application _application;

        internal UserInputEvents(Application application)
        {
            _application = application;
        }

        public event UserInputEventsSink_OnSelectEventHandler OnSelect;

        public event UserInputEventsSink_OnUnSelectEventHandler OnUnSelect;

        /// <summary>
        /// What a user's pick does (for the host): the active document's selection becomes these entities,
        /// raising OnUnSelect for what was selected before and OnSelect for the new ones.
        /// </summary>
        internal void SelectByUser(IList<object> entities)
        {
            Document document = _application.ActiveDocument;
            if (document == null)
            {
                return;
            }
            View view = _application.ActiveView;
            List<object> previous = document.SelectSet.ToList();
            document.SelectSet.Clear();
            if (previous.Count > 0 && OnUnSelect != null)
            {
                foreach (UserInputEventsSink_OnUnSelectEventHandler handler in OnUnSelect.GetInvocationList())
                {
                    try
                    {
                        // The pick positions are fixed at the origin in this stub, unlike
                        // Inventor, which passes the point picked in the model and in the view.
                        handler(new ObjectsEnumerator(previous), SelectionDeviceEnum.kGraphicsWindowSelection,
                            new Point(0, 0, 0), new Point2d(0, 0), view);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("OnUnSelect handler failed: " + ex);
                    }
                }
            }

            foreach (object entity in entities)
            {
                document.SelectSet.Select(entity);
            }
            if (document.SelectSet.Count > 0 && OnSelect != null)
            {
                foreach (UserInputEventsSink_OnSelectEventHandler handler in OnSelect.GetInvocationList())
                {
                    try
                    {
                        var more = new ObjectCollection();
                        // This stub drops any entities a handler puts in MoreSelectedEntities,
                        // whereas Inventor adds them to the selection.
                        handler(new ObjectsEnumerator(document.SelectSet.ToList()), ref more,
                            SelectionDeviceEnum.kGraphicsWindowSelection, new Point(0, 0, 0), new Point2d(0, 0), view);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("OnSelect handler failed: " + ex);
                    }
                }
            }
        }
    }
}
