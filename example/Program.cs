// Does BepInEx's part with the plug-in: construct it, load it, unload it.
var plugin = new SultansGameAccessibility.Plugin();
plugin.Load();
plugin.Unload();
