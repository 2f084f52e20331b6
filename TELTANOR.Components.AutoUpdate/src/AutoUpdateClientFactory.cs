/*
 * Picks the update client: the configured type, created through its parameterless constructor, or
 * WebAutoUpdateClient when no configuration or type resolves.
 */
using System;

namespace TELTANOR.Components.AutoUpdate;

public static class AutoUpdateClientFactory
{
    public static IAutoUpdateClient CreateAutoUpdateClient()
    {
        if (AutoUpdateConfiguration.Current?.AutoUpdateClientType == null)
        {
            return new WebAutoUpdateClient();
        }
        var client = (IAutoUpdateClient)Activator.CreateInstance(AutoUpdateConfiguration.Current.AutoUpdateClientType);
        return client;
    }
}
