/*
 * Prints the game's updateable and drawable component trees to the console as an indented list of
 * names and types on each replayed frame, for as long as the duration allows. Each tree is walked
 * from its root through Component.Traverse, with Writer as the callback. When SkipNonMatching is
 * set, components that are not updateable (or not drawable) in their tree are left out along with
 * their children.
 */
using System;
using System.Xml.Serialization;
using SolvaRel.Framework;
using SolvaRel.Utility;
using SolvaRel.Utility.Reflection;

namespace SolvaRel.Diagnostics.Events
{
    [Serializable]
    public class TraverseDiagnosticEvent : DiagnosticEvent
    {
        public TraverseDiagnosticEvent()
        {
            Updateable = true;
            Drawable = true;
            SkipNonMatching = true;
        }

        #region Overridden from DiagnosticEvent
        /// <inheritdoc/>
        public override bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            Console.WriteLine( "Traverse ({0}, {1}):", startFrame, currentFrame );

            Game game = Game.Instance;

            if(Updateable)
            {
                Console.WriteLine( "Updateable:" );
                Traverse( game.RootUpdateable, true, false );
            }

            if(Drawable)
            {
                Console.WriteLine( "Drawable:" );
                Traverse( game.RootDrawable, false, true );
            }

            return ContinueDurationBasedReplay( startFrame, currentFrame );
        }
        #endregion

        #region Traversal
        private void Traverse( Component component, bool updateable, bool drawable )
        {
            // Item1 tells Writer to filter on Updateable and Item2 on Drawable; with
            // SkipNonMatching off, both are false and every component is printed.
            component.Traverse( Writer, new Pair<bool, bool>( SkipNonMatching ? updateable : false, SkipNonMatching ? drawable : false ), 1 );
            Console.Out.Flush();
        }

        private static TraverseResult Writer( Component component, Pair<bool, bool> flags, int depth )
        {
            // Returning SkipChildren for a non-matching component leaves out its whole subtree,
            // and its own line is never written either.
            if(flags.Item1 && !component.Updateable)
            {
                return TraverseResult.SkipChildren;
            }

            if(flags.Item2 && !component.Drawable)
            {
                return TraverseResult.SkipChildren;
            }

            WriteLine( component, depth );

            return TraverseResult.Continue;
        }

        private static void WriteLine( Component component, int depth )
        {
            // Each depth level adds one tab of indentation, and a null name prints as "null".
            Console.WriteLine( "{0}Name: {1}, Type: {2}", new string( '\t', depth ), component.Name ?? "null", TypeName.ToPrettyFullName( component.GetType(), true ) );
        }
        #endregion

        [XmlAttribute( "updateable" )]
        public bool Updateable { get; set; }

        [XmlAttribute( "drawable" )]
        public bool Drawable { get; set; }

        [XmlAttribute( "skipNonMatching" )]
        public bool SkipNonMatching { get; set; }
    }
}
