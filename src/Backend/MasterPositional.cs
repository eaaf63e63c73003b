/*
 * Runs a caller's action with an assembly's master positional representation active. The
 * representation that was active before is reactivated in a finally block, even if the action
 * throws. Documents that are not assemblies, and assemblies already on master, run the action
 * unchanged. Save and SaveAs wrap Document.Save and Document.SaveAs in Run.
 */
using System;
using BrareTro.Diagnostics;
using Inventor;
using PositionalRep = Inventor.PositionalRepresentation;

namespace BrareTro.Backend
{
    /// <summary>
    /// Runs an action — an assembly save — with the MASTER positional representation active;
    /// the operator's own representation is put back afterwards.
    /// </summary>
    public static class MasterPositional
    {
        public static void Run(Document document, Action action)
        {
            PositionalRep previous = null;
            try
            {
                var assembly = document as AssemblyDocument;
                if (assembly != null)
                {
                    RepresentationsManager manager = assembly.ComponentDefinition.RepresentationsManager;
                    PositionalRep active = manager.ActivePositionalRepresentation;
                    // The search only runs when a non-master representation is active. previous is
                    // set only after Activate returns, so a restore happens only if the switch
                    // really took place.
                    if (active != null && !active.Master)
                    {
                        foreach (PositionalRep representation in manager.PositionalRepresentations)
                        {
                            if (!representation.Master) continue;
                            representation.Activate();
                            previous = active;
                            break;
                        }
                    }
                }
            }
            catch (Exception) { previous = null; }

            // If anything during the switch threw, previous was cleared, so nothing is restored,
            // and the action still runs.
            try { action(); }
            finally
            {
                // A failed restore is logged and not rethrown, so it cannot hide an exception from
                // the action.
                if (previous != null)
                {
                    try { previous.Activate(); }
                    catch (Exception exception) { ErrorLog.Write(exception, "restoring the positional representation after a save"); }
                }
            }
        }

        public static void Save(Document document)
        {
            Run(document, delegate { document.Save(); });
        }

        public static void SaveAs(Document document, string path, bool copy)
        {
            Run(document, delegate { document.SaveAs(path, copy); });
        }
    }
}
