// PostClient.PostAndExport.cs names the licence state flags ProductDebugFlags and combines them with State,
// which the other parts declare as AccessFlags: the two names are one type.
global using ProductDebugFlags = Licensing.AccessFlags;
