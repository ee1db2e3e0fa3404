/*
 * Defines the event detail types Rate, Quantity and Extended, with each stored value equal to its
 * label. No BQL constant classes are declared here, unlike the other lists.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABEventDetailTypeAttribute : PXStringListAttribute
    {
        public const string Rate = "Rate";
        public const string Quantity = "Quantity";
        public const string Extended = "Extended";

        public CWABEventDetailTypeAttribute() : base(
            new[]
            {
                Rate, Quantity, Extended
            },
            new[]
            {
                Rate, Quantity, Extended
            })
        {
        }
    }
}
