/*
 * Builds the options page list for this product by scanning every parts catalogue for types marked
 * with the dotTrace options page attribute. It keeps the types whose attribute fits the current
 * product configurations and adds the manually registered pages at the end.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotTrace.UI.Options;
using JetBrains.Application;
using JetBrains.Application.Env.RunsProducts;
using JetBrains.Application.Parts;
using JetBrains.Extension;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.UI.Options;
using JetBrains.UI.Options.OptionPages;

namespace JetBrains.dotTrace.Options {
    [ShellComponent]
    public class DotTraceOptionPagesList : OptionPagesList {
        readonly IPartsCatalogueSet myCatalogueSet;
        readonly ProductConfigurations myProductConfigurations;
        readonly IApplicationDescriptor myProduct;

        public DotTraceOptionPagesList(
			[NotNull] IPartsCatalogueSet catalogueSet,
			[NotNull] ProductConfigurations productConfigurations,
			[NotNull] IApplicationDescriptor product) : base(catalogueSet, productConfigurations, product)
		{
            myCatalogueSet = catalogueSet;
            myProductConfigurations = productConfigurations;
			myProduct = product;
		}

        public override ICollection<OptionsPageEntity> GetOptionPages()
		{
		    List<OptionsPageEntity> result = new List<OptionsPageEntity>();

			var filter = new CatalogueAttributeFilter<DotTraceOptionsPageAttribute>();

			foreach (IPartsCatalogue partCatalogType in myCatalogueSet) {
				// Failures are logged and swallowed at two levels. A bad part skips only that
				// part, while a catalogue that cannot be enumerated skips the rest of that
				// catalogue, so the other catalogues are still scanned.
				try {
					foreach (PartCatalogueType pageCatalog in filter.GetParts(partCatalogType)) {
						try {
							Type type = pageCatalog.Bind();
							// The root page is skipped during the scan.
							if (type == typeof(RootOptionsPage)) {
								continue;
							}
							DotTraceOptionsPageAttribute attribute = type.GetCustomAttribute<DotTraceOptionsPageAttribute>(false);
							if (IsPageInConfiguration(attribute, myProductConfigurations, myProduct)) {
								result.Add(new OptionsPageEntity(type, attribute));
							}
						} catch (Exception ex) {
							Logger.LogException(new InvalidOperationException($"Error processing the potential options page part {pageCatalog}.", ex));
						}
					}
				} catch (Exception ex) {
					Logger.LogException(new InvalidOperationException($"Could not enumerate the part catalog {partCatalogType} in search of options pages.", ex));
				}
			}

			// Pages in the inherited manually added list are appended after the scanned ones,
			// without a configuration check.
			result.AddRange(myManuallyAddedPages);

			return result;
		}
	}
}
