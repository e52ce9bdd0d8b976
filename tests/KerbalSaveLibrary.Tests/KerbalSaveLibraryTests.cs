/*
 * Exercises the save library with xUnit against a sample save copied beside the test binaries. The
 * tests cover the crude reader and writer, the world controller's listing, export, removal,
 * replacement, id randomizing and import of vessels, an XML key/value reader, node naming, and the
 * save controller's load. xUnit builds a fresh instance for each test, so every test gets its own
 * temp directory and its own controller opened on the sample, and it can change that tree freely.
 * Many assertions rely on fixed positions in the sample tree: four CREW nodes, then three vessels,
 * under FLIGHTSTATE.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KerbalSaveLibrary.Control;
using KerbalSaveLibrary.Data;
using KerbalSaveLibrary.Model;
using Xunit;

namespace KerbalSaveLibrary.Tests
{
    public class KerbalSaveLibraryTests : IDisposable
    {
        /// <summary>
        /// Resolved from the test output directory, so the sample must be copied there at build
        /// time.
        /// </summary>
        private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "persistent.sfs");
        /// <summary>
        /// Runs once per test instance, giving each test a new empty directory that Dispose deletes
        /// recursively.
        /// </summary>
        private readonly string _temp = Directory.CreateTempSubdirectory().FullName;
        private readonly KerbalWorldController _world = new KerbalWorldController(Sample);

        public void Dispose() => Directory.Delete(_temp, true);

        private string Temp(string name) => Path.Combine(_temp, name);

        /// <summary>
        /// Re-queried on every access, so it sees the tree that reload puts in place; Single throws
        /// unless the root has exactly one FLIGHTSTATE child.
        /// </summary>
        private KerbalTreeStructure Flight => _world.KerbalSaveWorld._kerbalChildren.Single(c => c.Type == "FLIGHTSTATE");

        /// <summary>
        /// Single throws when the key is missing or repeated, so use it only on keys that occur
        /// once on that node.
        /// </summary>
        private static string Value(KerbalTreeStructure node, string key) => node.Properties.Single(p => p.Key == key).Value;

        /// <summary>
        /// Looks one level down only, reading the properties of the node's direct children, such as
        /// a vessel's parts, and neither the node's own properties nor grandchildren.
        /// </summary>
        private static List<string> Values(KerbalTreeStructure vessel, string key) =>
            vessel._kerbalChildren.SelectMany(c => c.Properties).Where(p => p.Key == key).Select(p => p.Value).ToList();

        /// <summary>
        /// Returns the FLIGHTSTATE wrapper read back from export.sfs; the exported vessel sits at
        /// child index 4, after four CREW nodes.
        /// </summary>
        private KerbalTreeStructure ExportAndReadFirstVessel()
        {
            _world.exportVessel(_world.getAllVessels()[0], Temp("export.sfs"), true);
            return _world.ReadVessel(Temp("export.sfs"));
        }

        [Fact]
        public void ReadAll_ReadsSectionsPropertiesAndDepths()
        {
            KerbalTreeStructure root = KerbalCrudeSaveReader.ReadAll(Sample);
            Assert.Equal("GAME", root.Type);
            Assert.Equal(new[] { "PARAMETERS", "FLIGHTSTATE" }, root._kerbalChildren.Select(c => c.Type));
            // FLIGHTSTATE, then its fifth child (the first vessel, after four crew), then that
            // vessel's fourth child.
            KerbalTreeStructure actions = root._kerbalChildren[1]._kerbalChildren[4]._kerbalChildren[3];
            Assert.Equal("ACTIONGROUPS", actions.Type);
            Assert.Equal(4, actions.TreeDepth);
            // A value keeps its commas, and an equals sign inside a value stays part of the value.
            Assert.Equal("True, 12.5", Value(actions, "Stage"));
            Assert.Equal("a = b", Value(root._kerbalChildren[0], "note"));
        }

        [Fact]
        public void WriteKerbalSave_WritesTheTreeBackAsItWasRead()
        {
            Assert.True(KerbalCrudeSaveWriter.WriteKerbalSave(KerbalCrudeSaveReader.ReadAll(Sample), Temp("out.sfs")));
            // Compares the full text, so any change in indentation, spacing or order in the writer
            // fails this.
            Assert.Equal(File.ReadAllText(Sample), File.ReadAllText(Temp("out.sfs")));
        }

        [Fact]
        public void World_OpensAndReloads_AndAMissingFileCannotBeOpened()
        {
            // Emptying the live tree and reloading brings back all 7 nodes, which shows that
            // reload reparses the file.
            Flight._kerbalChildren.Clear();
            _world.reload();
            Assert.Equal(7, Flight._kerbalChildren.Count);
            // Assert.Throws needs the exact Exception type; a subclass would fail this.
            Exception ex = Assert.Throws<Exception>(() => new KerbalWorldController(Temp("missing.sfs")));
            Assert.StartsWith("Could not open savegame", ex.Message);
        }

        [Fact]
        public void GetAllVessels_ListsTheVessels()
        {
            Assert.Equal(new[] { "Lander One", "Station", "Probe" }, _world.getAllVessels().Select(v => Value(v, "name")));
            // A new first child of the root leaves the count at 3, so vessels are not found by the
            // position of FLIGHTSTATE.
            _world.KerbalSaveWorld._kerbalChildren.Insert(0, new KerbalTreeStructure("SCENARIO", 2, 0));
            Assert.Equal(3, _world.getAllVessels().Count);
        }

        [Fact]
        public void ExportVessel_WithCrewWrapsWorldCrew_WithoutCrewDropsCrewProperties()
        {
            KerbalTreeStructure exported = ExportAndReadFirstVessel();
            Assert.Equal("FLIGHTSTATE", exported.Type);
            // With crew, all four of the world's CREW nodes are written, not only the two that the
            // vessel's parts use.
            Assert.Equal(new[] { "CREW", "CREW", "CREW", "CREW", "VESSEL" }, exported._kerbalChildren.Select(c => c.Type));
            Assert.Equal("123456.7", Value(exported, "UT"));
            Assert.Equal(new[] { "0", "1" }, Values(exported._kerbalChildren[4], "crew"));

            KerbalTreeStructure vessel = _world.getAllVessels()[1];
            // A crew key put on the vessel itself checks that a bare export strips crew at the
            // vessel level as well as on its parts.
            vessel.Properties.Add(new KerbalProperty("crew", "2"));
            Assert.True(_world.exportVessel(vessel, Temp("bare.sfs"), false));
            KerbalTreeStructure bare = _world.ReadVessel(Temp("bare.sfs"));
            Assert.Equal("VESSEL", bare.Type);
            Assert.DoesNotContain(bare.Properties, p => p.Key == "crew");
            Assert.Equal("Station", Value(bare, "name"));
            Assert.Empty(Values(bare, "crew"));
            // The world's own vessel keeps its part crew indices, so exporting does not alter the
            // live tree.
            Assert.Equal(new[] { "2", "3" }, Values(vessel, "crew"));
        }

        [Fact]
        public void WriteKerbalSave_WritesTheWorld()
        {
            _world.WriteKerbalSave(Temp("world.sfs"));
            Assert.Equal(File.ReadAllText(Sample), File.ReadAllText(Temp("world.sfs")));
            Assert.True(_world.RemoveVessel(Value(_world.getAllVessels()[2], "pid")));
            _world.WriteKerbalSave(Temp("world.sfs"));
            // Checks the in-memory count after removal; the rewritten file is not read back.
            Assert.Equal(2, _world.getAllVessels().Count);
        }

        [Fact]
        public void RemoveVessel_RemovesCrewAndRenumbersOtherVessels_FalseForUnknownPid()
        {
            Assert.False(_world.RemoveVessel("no-such-pid"));
            Assert.Equal(3, _world.getAllVessels().Count);

            Assert.True(_world.RemoveVessel(Value(_world.getAllVessels()[0], "pid")));
            // Removing the first vessel also drops Ada and Bert, its crew.
            Assert.Equal(new[] { "Cleo Kerman", "Dora Kerman", "Station", "Probe" }, Flight._kerbalChildren.Select(c => c.ToString()));
            // Station's crew indices were 2 and 3; they follow Cleo and Dora down to 0 and 1,
            // because crew values index the remaining CREW nodes.
            Assert.Equal(new[] { "0", "1" }, Values(_world.getAllVessels()[0], "crew"));
        }

        [Fact]
        public void ReadVessel_ReadsAVesselFileWrittenAsAStructure()
        {
            _world.WriteKerbalSaveStructure(Temp("vessel.sfs"), _world.getAllVessels()[2]);
            // A lone vessel file reads back as the VESSEL node itself, not a wrapper.
            KerbalTreeStructure vessel = _world.ReadVessel(Temp("vessel.sfs"));
            Assert.Equal("Probe", vessel.ToString());
            Assert.Equal(new[] { "300", "301" }, Values(vessel, "uid"));
        }

        [Fact]
        public void ReplaceVessel_PutsTheNewVesselInTheOldOnesPlace_FalseWhenOldIsMissing()
        {
            KerbalTreeStructure old = _world.getAllVessels()[0];
            KerbalTreeStructure edited = ExportAndReadFirstVessel();
            edited._kerbalChildren[4].Properties[1].Value = "Lander Two";
            // The edited export is passed still in its FLIGHTSTATE wrapper, and the new vessel
            // takes the old one's place in the order.
            Assert.True(_world.ReplaceVessel(old, edited));
            Assert.Equal(new[] { "Lander Two", "Station", "Probe" }, _world.getAllVessels().Select(v => v.ToString()));

            KerbalTreeStructure unknown = new KerbalTreeStructure("VESSEL", 3, 0);
            unknown.Properties.Add(new KerbalProperty("pid", "no-such-pid"));
            // A pid not found in the world returns false and leaves the vessels unchanged.
            Assert.False(_world.ReplaceVessel(unknown, old));
            Assert.Equal(new[] { "Lander Two", "Station", "Probe" }, _world.getAllVessels().Select(v => v.ToString()));
        }

        [Fact]
        public void RandomizeVesselId_RaisesClashingUidsToFreeValuesAndCarriesLinks()
        {
            KerbalTreeStructure vessel = ExportAndReadFirstVessel()._kerbalChildren[4];
            Assert.Same(vessel, KerbalWorldController.RandomizeVesselId(vessel, _world.KerbalSaveWorld));
            List<string> uids = Values(vessel, "uid");
            Assert.Equal("104", uids[0]);
            // All three rooUid values follow the first part's new uid, 104, so links inside the
            // vessel survive the renumbering.
            Assert.Equal(new[] { "104", "104", "104" }, Values(vessel, "rooUid"));
            List<string> taken = _world.getAllVessels().SelectMany(v => Values(v, "uid").Concat(Values(v, "dockUid"))).ToList();
            // None of the new uid or dockUid values may collide with any uid or dockUid already in
            // the world.
            Assert.Empty(uids.Concat(Values(vessel, "dockUid")).Intersect(taken));
            Assert.Equal(3, uids.Distinct().Count());
            // The return value counts the replaced values, 3 here.
            Assert.Equal(3, KerbalWorldController.replaceAllNodePropertyValuesByKeyAndValueRecursive(vessel, "rooUid", "104", "7"));

            KerbalTreeStructure pair = new KerbalTreeStructure("VESSEL", 3, 0);
            foreach (string uid in new[] { "301", "302" })
            {
                KerbalTreeStructure part = new KerbalTreeStructure("PART", 4, 0);
                part.Properties.Add(new KerbalProperty("uid", uid));
                pair.AddChild(part);
            }
            KerbalWorldController.RandomizeVesselId(pair, _world.KerbalSaveWorld);
            // 301 clashes with Probe's part, and 302 is already held by this vessel's other part,
            // so 301 becomes 303 rather than 302; 302 clashes with nothing and is kept.
            Assert.Equal(new[] { "303", "302" }, Values(pair, "uid"));
        }

        [Fact]
        public void ImportVessel_AddsCrewAfterExistingCrewAndRewritesReferences()
        {
            ExportAndReadFirstVessel();
            Assert.True(_world.ImportVessel(Temp("export.sfs")));
            // Imported crew copies go after the existing four CREW nodes, and the vessel goes
            // after the existing vessels.
            Assert.Equal(new[] { "Ada Kerman", "Bert Kerman", "Cleo Kerman", "Dora Kerman", "Ada Kerman", "Bert Kerman", "Lander One", "Station", "Probe", "Lander One" },
                Flight._kerbalChildren.Select(c => c.ToString()));
            KerbalTreeStructure imported = _world.getAllVessels()[3];
            // The imported vessel's crew indices 0 and 1 become 4 and 5, the positions of the
            // copied crew, while Station keeps 2 and 3.
            Assert.Equal(new[] { "4", "5" }, Values(imported, "crew"));
            Assert.Equal(new[] { "2", "3" }, Values(_world.getAllVessels()[1], "crew"));
            // The sample's Stage value "True, 12.5" comes in as "True, 0", so the numbers in the
            // action groups are reset on import.
            Assert.Equal(new[] { "True, 0", "False, 0", "True, 0" }, imported._kerbalChildren[3].Properties.Select(p => p.Value));

            KerbalTreeStructure swapped = _world.ReadVessel(Temp("export.sfs"));
            // Swapping the two parts' crew references checks that import keeps each reference
            // pointing at the same kerbal and does not renumber by order.
            swapped._kerbalChildren[4]._kerbalChildren[0].Properties[3].Value = "1";
            swapped._kerbalChildren[4]._kerbalChildren[1].Properties[3].Value = "0";
            // Import must still find FLIGHTSTATE after a new first child is added to the root.
            _world.KerbalSaveWorld._kerbalChildren.Insert(0, new KerbalTreeStructure("SCENARIO", 2, 0));
            Assert.True(_world.ImportVessel(swapped));
            Assert.Equal(new[] { "Bert Kerman", "Ada Kerman" }, Values(_world.getAllVessels()[4], "crew").Select(i => Flight._kerbalChildren[int.Parse(i)].ToString()));
        }

        [Fact]
        public void ReadXmlPath_ReadsKeyValueDescriptions()
        {
            File.WriteAllText(Temp("values.xml"), "<values><description><key>sit</key><value>LANDED</value></description><description><key>type</key><value>Probe</value></description></values>");
            ValueXMLReadWrite xml = new ValueXMLReadWrite();
            xml.readXMLPath(Temp("values.xml"));
            // The pairs come back in document order.
            Assert.Equal(new[] { new KeyValuePair<string, string>("sit", "LANDED"), new KeyValuePair<string, string>("type", "Probe") }, xml.xmlValues);
        }

        [Fact]
        public void ToString_ShowsNameOrType_AndFallsBackToClassName()
        {
            KerbalTreeStructure vessel = _world.getAllVessels()[0];
            Assert.Equal("Lander One", vessel.ToString());
            Assert.Equal("pod", vessel._kerbalChildren[0].ToString());
            Assert.Equal("Ada Kerman", Flight._kerbalChildren[0].ToString());
            Assert.Equal("FLIGHTSTATE", Flight.ToString());
            vessel.Properties.RemoveAll(p => p.Key == "name");
            // With its name removed, a vessel shows the class's full name rather than its VESSEL
            // type.
            Assert.Equal(typeof(KerbalTreeStructure).FullName, vessel.ToString());
        }

        [Fact]
        public void LoadGame_ReadsTheSave_FalseForAMissingFile()
        {
            KerbalSaveController controller = new KerbalSaveController { SavePath = Sample };
            Assert.True(controller.LoadGame());
            Assert.Equal("GAME", controller.KerbalSaveWorld.Type);
            Assert.Equal("FLIGHTSTATE", controller.KerbalSaveWorld._kerbalChildren[1].Type);
            // Unlike the world controller's constructor, a missing file here gives false and not
            // an exception.
            Assert.False(controller.LoadGame(Temp("missing.sfs")));
        }
    }
}
