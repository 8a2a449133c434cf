/*
 * Drives the player automatically by breadth-first searching the dungeon grid for the nearest
 * reachable goal, and logs one CSV row of run statistics each time a run finishes. CollectPath
 * fills nextPath with the route in reverse order, and UpdateIdle uses it up one step at a time. A
 * single static writer is shared by all instances; it is opened once with a header built from the
 * dungeon's chest, pickup and monster databases. OnFinished must write its values in that same
 * column order.
 */
namespace Overburdened.Input {
  using Components;
  using SolvaRel;
  using SolvaRel.Framework;
  using SolvaRel.Physics;
  using SolvaRel.Utility;
  using Microsoft.Xna.Framework;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;

  public class SolverAIControllerComponent : AIControllerComponent {
    public const string DefaultName = "SolverAIController";
    /// <summary>
    /// Holds the route from goal back to start, so the last element is the first step to take.
    /// </summary>
    private readonly List<Direction> nextPath = new List<Direction>();
    /// <summary>
    /// Maps each visited point to the direction used to enter it; it serves both as the visited set
    /// and as back-pointers for rebuilding the path.
    /// </summary>
    private readonly Dictionary<Point, Direction> reached = new Dictionary<Point, Direction>();
    private readonly Queue<Point> process = new Queue<Point>();
    /// <summary>
    /// Pickup tiles already chosen as goals, skipped by later searches so the player does not keep
    /// heading for the same pickup; it is cleared on add and at each level end.
    /// </summary>
    private readonly HashSet<Point> notInterested = new HashSet<Point>();
    /// <summary>
    /// Reused for one CSV row at a time and cleared after each write.
    /// </summary>
    private readonly StringBuilder builder = new StringBuilder();

    public SolverAIControllerComponent() {
      Name = DefaultName;
    }

    protected override void OnAdded<TKey>(TKey key) {
      base.OnAdded(key);

      StartAnalytics();

      notInterested.Clear();
      Player.EndOfLevelReached += EndOfLevelReached;

      Seed = 0;
      Generation = 0;

      ((Microsoft.Xna.Framework.Game)SolvaRel.Game.Instance).Exiting += Exiting;

      // NoTarget means no step is in progress, so the first idle update plans a path.
      NextTarget = NoTarget;
      NextDirection = Direction.Up;
    }

    private void EndOfLevelReached() {
      notInterested.Clear();
    }

    protected override void OnRemoved<TKey>(TKey key, EntityBase entity) {
      base.OnRemoved(key, entity);

      ((Microsoft.Xna.Framework.Game)SolvaRel.Game.Instance).Exiting -= Exiting;
    }

    /// <summary>
    /// Fixed leading columns; the per-database counter columns are appended after these in
    /// StartAnalytics.
    /// </summary>
    private static readonly string[] header = new string[] {
      "Seed",
      "Generation",
      "Level",
      "Health",
      "Gold",
      "Attack",
      "Defense",
      "Vitality",
      "Speed",
      "Luck",
      "Attacking",
      "CreatureKilled",
      "GoldGained",
      "GoldSpent",
      "Inventory",
    };

    /// <summary>
    /// Static, so every instance and every run in this process writes to the same file, opened by
    /// the first StartAnalytics call.
    /// </summary>
    private static StreamWriter analytics = null;

    private void StartAnalytics() {
      if (null == analytics) {
        // Replaces spaces, dots, path separators and colons with underscores so the local time
        // string is usable as a file name; a time such as 3:04:05 becomes 3_04_05.
        string timestamp = System.DateTime.Now.ToLocalTime().ToString().Replace(' ', '_').Replace('.', '_');
        timestamp = timestamp.Replace(Path.DirectorySeparatorChar, '_').Replace(Path.PathSeparator, '_');
        timestamp = timestamp.Replace(Path.AltDirectorySeparatorChar, '_');
        timestamp = timestamp.Replace(':', '_');
        // Overwrites any file of that name; AutoFlush pushes each row out as soon as it is
        // written.
        analytics = new StreamWriter($"Analytics_{timestamp}.csv", false, Encoding.UTF8);
        analytics.AutoFlush = true;
        var combineHeader = new List<string>(header);
        var dungeon = Player.Creature.Dungeon;
        var chestDatabase = dungeon.ChestDatabase;
        // These three loops fix the order of the dynamic columns, and OnFinished repeats them in
        // the same order.
        foreach (var chest in chestDatabase.Descriptors.Value) {
          combineHeader.Add(chest.CounterKey);
        }
        var pickupDatabase = dungeon.PickupDatabase;
        foreach (var pickup in pickupDatabase.Descriptors.Value) {
          combineHeader.Add(pickup.CounterKey);
        }
        var monsterDatabase = dungeon.MonsterDatabase;
        foreach (var monster in monsterDatabase.Descriptors.Value) {
          combineHeader.Add(monster.CounterKey);
        }
        analytics.WriteLine(string.Join(",", combineHeader));
      }
    }

    private void Exiting(object sender, EventArgs eventArgs) {
      if (null != analytics) {
        analytics.Flush();
        analytics.Close();
        analytics.Dispose();
      }
    }

    /// <summary>
    /// The first two values are appended directly because Append always writes a leading comma.
    /// </summary>
    protected override void OnFinished() {
      builder.Append(Seed);
      builder.Append(',');
      builder.Append(Generation);
      var dungeon = Player.Creature.Dungeon;
      // Levels of 40 and above are recorded as 41, and one is subtracted for non-Normal dungeon
      // types; for example, level 40 of another type becomes 40 and level 12 becomes 11.
      var level = dungeon.Level >= 40 ? 41 : dungeon.Level;
      if (dungeon.CurrentProfile.LevelType != DungeonType.Normal) {
        level--;
      }
      Append(level);
      Append(Player.Creature.Health.Health);
      Append(Player.Gold);
      var attributes = Player.Creature.Attributes;
      Append(attributes.Attack);
      Append(attributes.Defense);
      Append(attributes.Vitality);
      Append(attributes.Speed);
      Append(attributes.Luck);
      AppendCounter("Attacking");
      AppendCounter("CreatureKilled");
      AppendCounter("GoldGained");
      AppendCounter("GoldSpent");
      // Counts the inventory slots, across all ItemType values, that hold an item.
      int itemCount = 0;
      var inventory = Player.Creature.Inventory;
      foreach (var itemType in Enum<Components.Items.ItemType>.GetValues()) {
        var item = inventory[itemType];
        if (null != item) {
          ++itemCount;
        }
      }
      Append(itemCount);
      var chestDatabase = dungeon.ChestDatabase;
      foreach (var chest in chestDatabase.Descriptors.Value) {
        AppendCounter(chest.CounterKey);
      }
      var pickupDatabase = dungeon.PickupDatabase;
      foreach (var pickup in pickupDatabase.Descriptors.Value) {
        AppendCounter(pickup.CounterKey);
      }
      var monsterDatabase = dungeon.MonsterDatabase;
      foreach (var monster in monsterDatabase.Descriptors.Value) {
        AppendCounter(monster.CounterKey);
      }
      analytics.WriteLine(builder.ToString());
      builder.Clear();
    }

    /// <summary>
    /// Writes a separating comma before every value after the first two.
    /// </summary>
    private void Append(int value) {
      builder.Append(',');
      builder.Append(value);
    }

    private void AppendCounter(string key) {
      var counters = Player.Creature.Counters;
      Append(counters[key]);
    }

    private static readonly Point NoTarget = new Point(-1, -1);
    private Point NextTarget { get; set; }
    private Direction NextDirection { get; set; }
    private uint Seed { get; set; }
    private ulong Generation { get; set; }

    /// <summary>
    /// Runs in three states: with no path left it plans one; with a path but no target it takes the
    /// next step; otherwise it keeps moving until the player reaches the target.
    /// </summary>
    protected override void UpdateIdle(GameTime gameTime) {
      CancelChoice();
      var point = Player.Creature.Point.Point;

      if (0 == nextPath.Count) {
        var health = Player.Creature.Health;
        // Stairs become a goal at half health or below; for example, 10 of 20 gives 0.5, which
        // counts.
        var searchStairs = (health.Health / (float)health.MaxHealth) <= 0.5f;
        // Tries the search first without monsters, then with monsters, then with both stairs and
        // monsters allowed.
        if (!CollectPath(point, searchStairs, false)) {
          if (!CollectPath(point, searchStairs, true)) {
            CollectPath(point, true, true);
          }
        }
        // Clears the target so the next update starts taking steps.
        NextTarget = NoTarget;
      }
      else if (this.NextTarget == NoTarget) {
        var index = nextPath.Count - 1;
        NextDirection = nextPath[index];
        NextTarget = MovementComponent.CalculateTarget(point, NextDirection);
        nextPath.RemoveAt(index);
        MoveTowards(gameTime, NextDirection);

        EntityBase occupant;
        // A move into a chest ends at once: because the target is now the current point, the next
        // update finds them equal and clears it.
        if (Player.Creature.Dungeon.IsOccupiedTile(this.NextTarget, out occupant)) {
          if (occupant.GetComponent("Chest") is ChestComponent chest) {
            NextTarget = point;
          }
        }
      }
      else {
        // Repeats the same direction each update until the position equals the target.
        if (point != NextTarget) {
          MoveTowards(gameTime, NextDirection);
        }
        else {
          NextTarget = NoTarget;
        }
      }
    }

    /// <summary>
    /// Returns false straight away when standing on the stairs. Otherwise it searches outward and
    /// stops at the first goal reached: stairs when allowed, an affordable pickup not in
    /// notInterested, or an affordable closed chest. It returns true only if a non-empty path was
    /// appended.
    /// </summary>
    private bool CollectPath(Point start, bool canStepOnStairs, bool allowMonsters) {
      var dungeon = Player.Creature.Dungeon;
      if (dungeon.Stairs.Point.Point == start) {
        return false;
      }
      reached.Clear();
      // Marking start as reached stops it from being re-entered; its direction is never read
      // because rebuilding the path stops at start.
      reached.Add(start, Direction.Up);
      process.Clear();
      process.Enqueue(start);
      Point? goodExit = null;
      while (process.Count > 0) {
        var point = process.Dequeue();
        var directions = DirectionExtension.DistinctFourWay;
        for (int di = 0; di < directions.Count; ++di) {
          var direction = directions[di];
          var neighbour = MovementComponent.CalculateTarget(point, direction);
          if (CanMoveTo(neighbour)) {
            bool pass = true;
            EntityBase occupant;
            // Each occupant check is independent. A monster blocks the tile unless allowMonsters
            // is set.
            if (dungeon.IsOccupiedTile(neighbour, out occupant)) {
              if (occupant.GetComponent("Monster") is MonsterComponent monster) {
                if (!allowMonsters) {
                  pass = false;
                }
              }
              // stairs
              if (occupant.GetComponent("Interaction") is StairsComponent stairs) {
                if (canStepOnStairs) {
                  if (AddPointIfNotReached(neighbour, direction)) {
                    // break exits only the direction loop; clearing the queue is what ends the
                    // outer while.
                    process.Clear();
                    goodExit = neighbour;
                    break;
                  }
                }
                else {
                  // Stairs block the tile when they are not a wanted goal.
                  pass = false;
                }
              }
              // pickup
              if (occupant.GetComponent("Pickup") is PickupComponent pickup) {
                // An affordable pickup that is already in notInterested stays passable as an
                // ordinary tile; a pickup the player cannot afford blocks the tile.
                if (Player.Gold >= pickup.Cost.Cost) {
                  if (!notInterested.Contains(neighbour)) {
                    if (AddPointIfNotReached(neighbour, direction)) {
                      process.Clear();
                      goodExit = neighbour;
                      // Recorded while planning, so later searches skip this pickup even before it
                      // is reached.
                      notInterested.Add(neighbour);
                      break;
                    }
                  }
                }
                else {
                  pass = false;
                }
              }
              // chest
              if (occupant.GetComponent("Chest") is ChestComponent chest) {
                // Opened chests and chests the player cannot afford block the tile.
                if (chest.IsClosed && Player.Gold >= chest.Cost.Cost) {
                  if (AddPointIfNotReached(neighbour, direction)) {
                    process.Clear();
                    goodExit = neighbour;
                    break;
                  }
                }
                else {
                  pass = false;
                }
              }
              // shopkeeper
              if (occupant.GetComponent("ShopKeeper") is ShopKeeperComponent shopkeeper) {
                // Shopkeepers always block the tile.
                pass = false;
              }
            }
            if (pass) {
              AddPointIfNotReached(neighbour, direction);
            }
          }
        }
      }
      // Walks back from the goal, stepping against each recorded direction. Example: start, Right
      // to A, then Down to the goal gives nextPath [Down, Right], and UpdateIdle takes Right
      // first.
      if (goodExit != null) {
        var p = goodExit.Value;
        while (p != start) {
          var direction = reached[p];
          nextPath.Add(direction);
          p = MovementComponent.CalculateTarget(p, direction.Mirror());
        }
        return nextPath.Count > 0;
      }
      return false;
    }

    /// <summary>
    /// Returns true only the first time a point is reached, so a goal triggers only on its first
    /// discovery.
    /// </summary>
    private bool AddPointIfNotReached(Point p, Direction d) {
      if (!reached.ContainsKey(p)) {
        reached.Add(p, d);
        process.Enqueue(p);
        return true;
      }
      return false;
    }
  }
}
