using System;
using System.IO;
using KerbalSaveLibrary.Control;
using KerbalSaveLibrary.Model;

// Usage: dotnet run --project example -- SAVE OUT
// Opens SAVE, lists its vessels, exports the first one with its crew beside OUT, reads it back,
// gives it free ids, imports it, and writes the world to OUT.
KerbalWorldController world = new KerbalWorldController(args[0]);
foreach (KerbalTreeStructure vessel in world.getAllVessels())
{
    Console.WriteLine(vessel.ToString());
}
string exportPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), "exported-vessel.sfs");
world.exportVessel(world.getAllVessels()[0], exportPath, true);
KerbalTreeStructure exported = world.ReadVessel(exportPath);
KerbalWorldController.RandomizeVesselId(exported, world.KerbalSaveWorld);
Console.WriteLine("Imported: " + world.ImportVessel(exported));
world.WriteKerbalSaveStructure(args[1], world.KerbalSaveWorld);
