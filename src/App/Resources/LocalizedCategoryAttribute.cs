/*
 * Property-grid category attribute whose display text is looked up through
 * TypeMapping.LocalizeString, using the constructor's category string as the lookup tag.
 */
namespace App.Resources
{
    using System;
    using System.ComponentModel;
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class LocalizedCategoryAttribute : CategoryAttribute
    {
        internal const string footprint = "$Revision$";
        public LocalizedCategoryAttribute(string category) : base(category)
        {
        }

        protected override string GetLocalizedString(string categoryTag)
        {
            return TypeMapping.LocalizeString(categoryTag);
        }
    }
}
