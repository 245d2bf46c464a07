using System.Dynamic;
using TALLENEX.Applications.StruWalker.Controls;

namespace TALLENEX.Applications.StruWalker.DataModel
{
    /// <summary>
    /// Reads one property of a dynamic object by name and carries the attribute definition its
    /// value goes to.
    /// </summary>
    public class PropertyMemberBinder : GetMemberBinder
    {
        /// <summary>
        /// A binder for the property with the given name, case-sensitive.
        /// </summary>
        public PropertyMemberBinder(string name, AttributeDefinition definition) : base(name, false)
        {
            Definition = definition;
        }

        /// <summary>
        /// The attribute definition the property's value goes to.
        /// </summary>
        public AttributeDefinition Definition { get; }

        /// <summary>
        /// Binding through the dynamic runtime is not used: the object's TryGetMember is called directly.
        /// </summary>
        public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject errorSuggestion)
        {
            return errorSuggestion;
        }
    }
}
