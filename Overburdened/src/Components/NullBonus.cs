/*
 * An IBonus that returns every value unchanged, through one shared instance.
 */
namespace Overburdened.Components
{
    public class NullBonus : IBonus
    {
        public static readonly NullBonus Instance = new NullBonus();
        
        public int ApplyBonus(int value) => value;
    }
}
