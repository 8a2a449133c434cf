/*
 * Captures and restores the seed and generation of the game's random number generators so that a
 * replay can continue from the same random state. Record snapshots the default generator and every
 * named generator of the running game. Replay writes those snapshots back onto the current
 * service's generators and then waits out its duration.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Collections;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace SolvaRel.Diagnostics.Events
{
    [Serializable]
    public class RandomNumberServiceDiagnosticEvent : DiagnosticEvent
    {
        #region Overridden from DiagnosticEvent
        /// <inheritdoc/>
        public override bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            RandomNumberService service = Game.Instance.RandomNumberService;

            // The default generator is always restored, while named generators are matched by
            // their key.
            Default.RestoreTo( service.Default );
            if(Generators != null)
            {
                IRandomNumberGenerator arrayGenerator;
                foreach(KeyValuePair<string, GeneratorState> generator in Generators)
                {
                    // A recorded name with no generator in the current service is skipped, and
                    // generators that were not recorded keep their present state.
                    if(service.Generators.TryGetValue( generator.Key, out arrayGenerator ))
                    {
                        generator.Value.RestoreTo( arrayGenerator );
                    }
                }
            }

            return ContinueDurationBasedReplay( startFrame, currentFrame );
        }
        #endregion

        #region Instantiation
        public static RandomNumberServiceDiagnosticEvent Record()
        {
            RandomNumberServiceDiagnosticEvent result = new RandomNumberServiceDiagnosticEvent();

            RandomNumberService service = Game.Instance.RandomNumberService;

            result.Default = GeneratorState.RecordFrom( service.Default );
            // Generators stays null when the service has no named generators, and Replay treats
            // null as nothing to restore.
            if(service.Generators.Count > 0)
            {
                result.Generators = new SerializableDictionary<string, GeneratorState>( service.Generators.Count );
                foreach(KeyValuePair<string, IRandomNumberGenerator> generator in service.Generators)
                {
                    result.Generators.Add( generator.Key, GeneratorState.RecordFrom( generator.Value ) );
                }
            }

            return result;
        }
        #endregion

        public GeneratorState Default { get; set; }

        public SerializableDictionary<string, GeneratorState> Generators { get; set; }

        /// <summary>
        /// Value snapshot of a generator's Seed and Generation; RecordFrom copies both out of a
        /// generator and RestoreTo writes both back.
        /// </summary>
        [Serializable]
        public struct GeneratorState
        {
            #region Instantiation
            public GeneratorState( uint seed, ulong generation )
            {
                Seed = seed;
                Generation = generation;
            }
            #endregion

            public void RestoreTo( IRandomNumberGenerator generator )
            {
                generator.Seed = Seed;
                generator.Generation = Generation;
            }

            public static GeneratorState RecordFrom( IRandomNumberGenerator generator )
            {
                return new GeneratorState( generator.Seed, generator.Generation );
            }

            #region Fields
            public uint Seed;
            public ulong Generation;
            #endregion
        }
    }
}
