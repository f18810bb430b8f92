/*
 * Keeps a static map from each registered add-in module to its ribbon IDs, filled by ApplyFix and
 * emptied by the finalize handler. Before a ribbon loads, the handler looks up the sender's IDs
 * and, on a case-insensitive match, strips the getEnabled attribute from the markup. Every handler
 * logs exceptions rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using AddinExpress.MSO;
using caltevia.Common.Core.Logging;

namespace caltevia.Common.ADX 
{
	[PublicAPI]
	public static class AddinModuleRibbonXmlVisibilityCallbackFix
	{

		static readonly Dictionary<ADXAddinModule, IEnumerable<string>> AddinModules;
		static readonly ILogWrapper Logger;

		static AddinModuleRibbonXmlVisibilityCallbackFix()
		{
			AddinModules = new Dictionary<ADXAddinModule, IEnumerable<string>>();
			Logger = LogProvider.Current;
		}

		public static void ApplyFix(
			[NotNull] this ADXAddinModule addinModule,
			[NotNull] IEnumerable<string> targetRibbons)
		{
			try
			{
				// A second call for the same module throws, and the catch below logs it, so the
				// first ID list stays and no handlers are attached twice.
				if (AddinModules.ContainsKey(addinModule))
					throw new ArgumentException(nameof(addinModule));

				AddinModules.Add(addinModule, targetRibbons);

				addinModule.OnRibbonBeforeLoad += ADXCallbacksModule_OnRibbonBeforeLoad;
				addinModule.AddinFinalize += ADXCallbacksModule_AddinFinalize;
			}
			catch (Exception ex)
			{
				Logger.Error("ApplyFix(addinModule): Failed to fix visibility callbacks", ex);
			}
		}

		static void ADXCallbacksModule_AddinFinalize(object sender, EventArgs e)
		{
			try
			{
				var module = (ADXAddinModule) sender;
				module.AddinFinalize -= ADXCallbacksModule_AddinFinalize;
				module.OnRibbonBeforeLoad -= ADXCallbacksModule_OnRibbonBeforeLoad;
				AddinModules.Remove(module);
			}
			catch (Exception ex)
			{
				Logger.Error("ADXCallbacksModule_AddinFinalize(sender): Failed to unhook addin from last frame", ex);
			}
		}

		static void ADXCallbacksModule_OnRibbonBeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e)
		{
			try
			{
				// An unregistered sender makes this lookup throw; the catch logs it and leaves the
				// markup unchanged.
				var ribbons = AddinModules[(ADXAddinModule) sender];
				// A match such as "Ribbon.Mail" against "ribbon.mail" removes every exact
				// occurrence of the attribute text.
				if (ribbons.Any(x => string.Equals(e.RibbonId, x, StringComparison.InvariantCultureIgnoreCase)))
					e.Xml = e.Xml.Replace("getEnabled=\"getEnabled_ADXCallback\"","");
			}
			catch (Exception ex)
			{
				Logger.Error("ADXCallbacksModule_OnRibbonBeforeLoad(sender, e): Failed to remove invalid callbacks", ex);
			}
		}
	}
}
