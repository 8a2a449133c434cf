/*
 * Holds a component's name behind an overridable property.
 */
namespace Overburdened.Components
{
    public class Descriptor
    {
        /// <summary>
        /// Starts empty, so Name reads as an empty string before any assignment.
        /// </summary>
        private string name = string.Empty;

        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                SolvaRel.Utility.NonNullable.Set(ref name, value, "value", "");
            }
        }
    }
}
