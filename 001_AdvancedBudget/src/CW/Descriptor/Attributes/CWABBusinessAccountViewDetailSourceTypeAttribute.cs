/*
 * Lists the two source types for a business account view detail, New and Default, with each stored
 * value equal to its label. It also gives BQL constant classes whose names are escaped with @
 * because they clash with C# keywords.
 */
using PX.Data;

namespace AdvancedBudget.CW.Descriptor.Attributes
{
    public class CWABBusinessAccountViewDetailSourceTypeAttribute : PXStringListAttribute
    {
        #region Constants definition
        public const string New = "New";
        public const string Default = "Default";
        #endregion

        public CWABBusinessAccountViewDetailSourceTypeAttribute() :
             base(
                 new[]
                 {
                    New, Default
                 },
                 new[]
                 {
                        "New", "Default"

                 })
        {

        }

        public class @new : BqlString.Constant<@new>
        {
            public @new() : base(New) {}
        }

        public class @default : BqlString.Constant<@default>
        {
            public @default() : base(Default) { }
        }
    }
}
