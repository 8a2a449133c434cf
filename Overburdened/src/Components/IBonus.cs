/*
 * Contract for a bonus that turns an integer value into an adjusted one.
 */
namespace Overburdened.Components
{
	public interface IBonus
	{
		int ApplyBonus( int value );
	}
}
