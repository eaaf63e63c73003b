/*
 * Keeps one process-wide Inventor Application for drawing generation; Install must run first with
 * a non-null instance, or reading Current throws InvalidOperationException.
 */
using System;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Process-wide reference to the live Inventor instance.
    /// </summary>
    internal static class DrawingApp
    {
        private static Application _current;

        internal static Application Current
        {
            get
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("No Inventor application installed for drawing generation.");
                }
                return _current;
            }
        }

        internal static void Install(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            // A later Install call replaces the stored instance for every subsequent Current read.
            _current = application;
        }
    }
}
