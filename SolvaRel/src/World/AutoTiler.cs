/*
 * Rewrites the tile IDs of a grid according to which of each cell's eight neighbors belong to a
 * rule's neighbor set. For each cell whose Source tile ID has a rule, the matching neighbors are
 * packed into a byte, and the rule maps that byte to a replacement ID. Results go into the
 * Intermediate grid, and committing copies Intermediate into Target. When Source and Target are
 * one grid, committing only after a pass keeps every calculation reading the unmodified tiles. The
 * flood fill starts at one cell and spreads to neighbors only while mappings keep being applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolvaRel.Utility;
using SolvaRel.Assets;

using pi = SolvaRel.Physics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Point = Microsoft.Xna.Framework.Point;

namespace SolvaRel.World
{
    public class AutoTiler
    {
        private Asset<AutoTileRules> rules;

        /// <summary>
        /// Uses one grid as both Source and Target, so committing overwrites the very tiles that
        /// later calculations read.
        /// </summary>
        public AutoTiler(Asset<AutoTileRules> rules, Grid2<int> sourceTarget)
            : this(rules, sourceTarget, sourceTarget)
        { }

        public AutoTiler(Asset<AutoTileRules> rules, Grid2<int> source, Grid2<int> target)
        {
            Rules = rules;

            // Routed through the SourceTargetPair setter, so its null and size checks and the
            // Intermediate allocation also run on construction.
            SourceTargetPair = new Pair<Grid2<int>, Grid2<int>>(source, target);
        }

        #region AutoTile Step 1

        #region Source
        #region Overall

        /// <summary>
        /// Performs the "AutoTile" calculation.
        /// Fills the "Intermediate" grid with computation results.
        /// </summary>
        /// <param name="commit">If true, the tile IDs in the "Target" grid will also be updated.</param>
        /// <returns>True if any tile mapping was applied.</returns>
        public bool AutoTile(bool commit = true)
        {
            var result = false;

            // Per-cell commit stays off during the pass, so with a shared Source and Target grid
            // no cell reads another cell's new value.
            foreach (var coordinate in Source.Items.EnumerateIndices())
            {
                if (AutoTileInternal(coordinate, false))
                {
                    // The loop does not stop at the first mapping; every cell is still calculated.
                    result = true;
                }
            }

            if (commit)
            {
                Commit();
            }

            return result;
        }

        public bool AutoTile(int x, int y, bool commit = true)
        {
            return AutoTile(new Point(x, y), commit);
        }

        public bool AutoTile(Point point, bool commit = true)
        {

            // Out-of-grid points return false and leave every grid untouched.
            if (!Source.IsValidIndex(point))
            {
                return false;
            }

            // Committing here copies only this one cell into Target.
            return AutoTileInternal(point, commit);
        }

        private bool AutoTileInternal(Point point, bool commit)
        {
            var modified = false;

            var sourceTileId = Source[point];

            AutoTileRules.Rule rule;

            // Tiles without a rule are passed through unchanged into Intermediate.
            if (Rules.Value.SourceRules.TryGetValue(sourceTileId, out rule))
            {
                int targetTileId;

                var setupId = CalculateNeighborSetupId(point, rule);

                // Counts as modified whenever a mapping exists, even if it maps to the same ID.
                if (rule.TryGetTileIdMapping(setupId, out targetTileId))
                {
                    modified = true;
                }
                else
                {
                    targetTileId = sourceTileId;
                }

                Intermediate[point] = targetTileId;
            }
            else
            {
                Intermediate[point] = sourceTileId;
            }

            if (commit)
            {
                CommitInternal(point);
            }

            return modified;
        }

        #region Neighbor Setup Id

        /// <summary>
        /// Bit i is set when the neighbor at CoordinatesEightWay[i] matches, so index i must name
        /// the same direction in DistinctEightWay and CoordinatesEightWay. Example: matches only at
        /// indices 0 and 2 give 1 | 4 = 5.
        /// </summary>
        private byte CalculateNeighborSetupId(Point point, AutoTileRules.Rule rule)
        {
            byte resultId = 0;

            for (int i = 0; i < pi.DirectionExtension.DistinctEightWay.Count; i++)
            {
                var neighborCoordinates = point.Add(pi.DirectionExtension.CoordinatesEightWay[i]);

                if (HasNeighborTileId(neighborCoordinates, rule.Neighbors) &&
                    IsNeighborTileRelevantInSetup(point, i, rule))
                {
                    resultId |= (byte)(1 << i);
                }
            }

            return resultId;
        }

        private bool HasNeighborTileId(Point coordinate, HashSet<int> neighborTileIds)
        {
            // Cells outside the grid count as non-matching, so edge cells never get bits for those
            // directions.
            if (!Source.IsValidIndex(coordinate))
            {
                return false;
            }

            return neighborTileIds.Contains(Source[coordinate]);
        }

        /// <summary>
        /// Non-cardinal directions can be dropped by the rule unless both directions next to them
        /// in the list also hold neighbor tiles; all other directions are always relevant.
        /// </summary>
        private bool IsNeighborTileRelevantInSetup(Point point, int directionIndex, AutoTileRules.Rule rule)
        {
            var distinctEightWay = pi.DirectionExtension.DistinctEightWay;
            var direction = distinctEightWay[directionIndex];

            if (pi.DirectionExtension.IsDistinctNonCardinal(direction) && rule.DiscardNonCardinalsWithoutAdjacents)
            {
                // Adding Count first keeps the modulo operands non-negative: with eight directions
                // and index 0, indexOfNext is 8, previous is 7 and following is 1.
                var indexOfNext = (directionIndex + distinctEightWay.Count);
                var indexOfPrevious = (indexOfNext - 1) % distinctEightWay.Count;
                var indexOfFollowing = (indexOfNext + 1) % distinctEightWay.Count;

                return DirectionHasNeighborTileId(point, indexOfPrevious, rule.Neighbors) &&
                    DirectionHasNeighborTileId(point, indexOfFollowing, rule.Neighbors);
            }

            return true;
        }

        private bool DirectionHasNeighborTileId(Point point, int index, HashSet<int> neighborTileIds)
        {
            var neighborCoordinates = point.Add(pi.DirectionExtension.CoordinatesEightWay[index]);

            return neighborTileIds.Contains(Source[neighborCoordinates]);
        }

        #endregion

        #endregion

        #region Close

        /// <summary>
        /// Copies every Intermediate cell, including cells never calculated, which hold -1 after
        /// allocation or whatever an earlier run left there.
        /// </summary>
        public void Commit()
        {
            foreach (var coordinate in Source.Items.EnumerateIndices())
            {
                CommitInternal(coordinate);
            }
        }

        public void Commit(int x, int y)
        {
            Commit(new Point(x, y));
        }

        public void Commit(Point point)
        {
            if (Source.IsValidIndex(point))
            {
                CommitInternal(point);
            }
        }

        private void CommitInternal(Point point)
        {
            Target[point] = Intermediate[point];
        }

        #endregion

        #region Flood Fill

        /// <summary>
        /// Cells waiting to be calculated; shared by every fill on this instance and emptied when
        /// each fill ends.
        /// </summary>
        private Queue<Point> floodFillRequired = new Queue<Point>();
        /// <summary>
        /// Every cell queued in the current fill, so each cell is calculated at most once and the
        /// final commit knows which cells to copy.
        /// </summary>
        private HashSet<Point> floodFillRegistered = new HashSet<Point>();

        public void AutoTileFloodFill(int x, int y, bool commit = true)
        {
            AutoTileFloodFill(new Point(x, y), commit);
        }

        public void AutoTileFloodFill(Point point, bool commit = true)
        {
            if (Source.IsValidIndex(point))
            {
                AutoTileFloodFillInternal(point, commit);
            }
        }

        private void AutoTileFloodFillInternal(Point point, bool commit)
        {
            // The start cell's in-grid neighbors are queued even if the start cell itself gets no
            // mapping.
            AddCoordinateForFloodFill(point);
            AddAdjacentCoordinatesForFloodFill(point);

            // A do-while is safe because the queue holds at least the start cell.
            do
            {
                var current = floodFillRequired.Dequeue();

                // The fill spreads only from cells where a mapping was applied; a cell without a
                // rule or mapping stops it in that direction.
                if (AutoTileInternal(current, false))
                {
                    AddAdjacentCoordinatesForFloodFill(current);
                }
            } while (floodFillRequired.Count > 0);

            if (commit)
            {
                // Copies every registered cell, including those whose Intermediate value equals
                // their source ID.
                foreach (var registered in floodFillRegistered)
                {
                    CommitInternal(registered);
                }
            }

            // Clearing both lets the next fill revisit the same cells.
            floodFillRequired.Clear();
            floodFillRegistered.Clear();
        }

        private void AddAdjacentCoordinatesForFloodFill(Point current)
        {
            Point neighbor;

            foreach (var coordinate in pi.DirectionExtension.CoordinatesEightWay)
            {
                neighbor = current.Add(coordinate);

                // Skipping registered cells keeps cells from being queued again, so the loop ends
                // on a finite grid.
                if (Source.IsValidIndex(neighbor) && !floodFillRegistered.Contains(neighbor))
                {
                    AddCoordinateForFloodFill(neighbor);
                }
            }
        }

        private void AddCoordinateForFloodFill(Point coordinate)
        {
            floodFillRequired.Enqueue(coordinate);
            floodFillRegistered.Add(coordinate);
        }

        #endregion

        #region Get & Set

        public Asset<AutoTileRules> Rules
        {
            get
            {
                return rules;
            }
            set
            {
                Asset.NonNullable.Set(ref rules, value, "Rules");
            }
        }

        public Grid2<int> Source { get; private set; }

        public Grid2<int> Target { get; private set; }

        public Pair<Grid2<int>, Grid2<int>> SourceTargetPair
        {
            get
            {
                // Returns a new pair on each read; changing it affects nothing until it is
                // assigned back.
                return new Pair<Grid2<int>, Grid2<int>>(Source, Target);
            }
            set
            {
                Throw.ArgumentNull.IsNull(value.Item1, "Source");
                Throw.ArgumentNull.IsNull(value.Item2, "Target");

                // Sizes must match because one coordinate indexes Source, Intermediate and Target
                // alike.
                Throw.Argument.If(value.Item1.Size != value.Item2.Size,
                    "The size of the \"Source\" and \"Target\" grids must match!");

                Source = value.Item1;
                Target = value.Item2;

                // Intermediate is kept when the size is unchanged, so old values survive a grid
                // swap; a new one is filled with -1.
                if (Intermediate == null || Intermediate.Size != Source.Size)
                {
                    Intermediate = new Grid2<int>(Source.Size, -1);
                }
            }
        }

        public Grid2<int> Intermediate { get; private set; }

        #endregion
        #endregion
        #endregion
    }
}
