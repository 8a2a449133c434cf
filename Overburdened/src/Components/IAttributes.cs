/*
 * Contract for a readable and writable set of five integer attribute values.
 */
namespace Overburdened.Components
{
	public interface IAttributes
	{
		int Attack
		{
			get;
			set;
		}

		int Defense
		{
			get;
			set;
		}

		int Vitality
		{
			get;
			set;
		}

		int Speed
		{
			get;
			set;
		}

		int Luck
		{
			get;
			set;
		}
	}
}
