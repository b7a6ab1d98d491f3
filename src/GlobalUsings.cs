// Project-wide aliases: the code writes FieldManager.X and ObjectLogging.X for the framework's
// AvalancheX.Business.FieldManager and AvalancheX.Business.ObjectLogging namespaces.
global using FieldManager = AvalancheX.Business.FieldManager;
global using ObjectLogging = AvalancheX.Business.ObjectLogging;
