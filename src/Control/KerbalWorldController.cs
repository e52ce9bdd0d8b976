using KerbalSaveLibrary.Data;
using KerbalSaveLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace KerbalSaveLibrary.Control
{
    public class KerbalWorldController
    {
        private string gamepath="";
        public string SaveGamePath { get; set; }
        /// <summary>
        /// this is the game data in its crude format. Generic
        /// </summary>
        public KerbalTreeStructure KerbalSaveWorld { get; set; }
        /// <summary>
        /// creates a world  from a savegame
        /// </summary>
        /// <param name="_saveGamePath">full path for savegame. i.e c:\ksp\game\saves\default\persistent.sfs</param>
        public KerbalWorldController(string _saveGamePath)
        {
            try
            {
                gamepath = _saveGamePath;
                KerbalSaveWorld = KerbalCrudeSaveReader.ReadAll(_saveGamePath);
            }
            catch (Exception ex)
            {
                // The original exception is wrapped with only its message, so its type and stack
                // trace are lost.
                throw new Exception("Could not open savegame, " + _saveGamePath + " : " + ex.Message);
            }
        }
        public void reload() {
            KerbalSaveWorld = KerbalCrudeSaveReader.ReadAll(gamepath);
        }
        /// <summary>
        /// this gets a list of all the vessels in the file. 
        /// </summary>
        /// <returns>returns a list of KerbalTreeStructures.</returns>
        public List<KerbalTreeStructure> getAllVessels()
        {
            if (KerbalSaveWorld != null)
            {
                // The vessel list is read from the FLIGHTSTATE top-level child.
                var Vessels = KerbalSaveWorld._kerbalChildren.Where(o => o.Type == "FLIGHTSTATE").Single()._kerbalChildren.Where(o => o.Type == "VESSEL").ToList();
                return Vessels;
            }
            return new List<KerbalTreeStructure>();
        }

        public bool exportVessel(KerbalTreeStructure vessel, string _exportPath, bool includeCrew)
        {
            if (includeCrew)
            {
                List<KerbalTreeStructure> Kerbal = KerbalSaveWorld._kerbalChildren.Where(o => o.Type == "FLIGHTSTATE")
                    .Single()._kerbalChildren.Where(o => o.Type == "CREW").ToList();
                var Flightstate =  KerbalSaveWorld._kerbalChildren.Where(o => o.Type == "FLIGHTSTATE")
                    .Single();
                // Exporting with crew wraps all of the world's CREW entries and the vessel in a
                // new FLIGHTSTATE node that shares the world's FLIGHTSTATE properties.
                KerbalTreeStructure airlockstate = new KerbalTreeStructure("FLIGHTSTATE",2,0);
                airlockstate.Properties = Flightstate.Properties;
                airlockstate.AddChildren(Kerbal);
                airlockstate.AddChild(vessel);
                vessel = airlockstate;
            }
            else {
                // Exporting without crew drops the vessel's own crew properties in place, so the
                // passed vessel is changed too.
                List<KerbalProperty> Kerbal = vessel.Properties.Where(o => o.Key.Equals("crew")).ToList();
                foreach(KerbalProperty p in Kerbal)
                {
                    vessel.Properties.Remove(p);
                }
                // The parts' crew references are left out of a copy of the vessel, so the parts
                // in the world keep theirs.
                KerbalTreeStructure bare = new KerbalTreeStructure(vessel.Type, vessel.TreeDepth, vessel.ItemLineStart);
                bare.Properties = vessel.Properties;
                foreach (KerbalTreeStructure child in vessel._kerbalChildren)
                {
                    KerbalTreeStructure part = new KerbalTreeStructure(child.Type, child.TreeDepth, child.ItemLineStart);
                    part.Properties = child.Properties.Where(o => !(child.Type.Equals("PART") && o.Key.Equals("crew"))).ToList();
                    part.AddChildren(child._kerbalChildren);
                    bare.AddChild(part);
                }
                vessel = bare;
            }
            return KerbalCrudeSaveWriter.WriteKerbalSave(vessel, _exportPath);

        }
        /// <summary>
        /// Write out a structure to a specific path. 
        /// </summary>
        /// <param name="_saveGamePath">path to write out savegame to. i.e. c:/ksp/game/saves/default/persistent.sfs</param>
        public void WriteKerbalSaveStructure(string _saveGamePath, KerbalTreeStructure structure)
        {
            KerbalCrudeSaveWriter.WriteKerbalSave(structure, _saveGamePath);
        }
        /// <summary>
        /// Write out savegame to a specific path and reload the world. 
        /// </summary>
        /// <param name="_saveGamePath">path to write out savegame to. i.e. c:/ksp/game/saves/default/persistent.sfs</param>
        public void WriteKerbalSave(string _saveGamePath)
        {
            KerbalCrudeSaveWriter.WriteKerbalSave(KerbalSaveWorld, _saveGamePath);
            // The world is re-read from the path just written.
            KerbalSaveWorld = KerbalCrudeSaveReader.ReadAll(_saveGamePath);
        }
        /// <summary>
        /// remove vessel from current world. 
        /// </summary>
        /// <param name="PID">id of vessel to remove</param>
        /// <returns>successful true/false</returns>
        public bool RemoveVessel(string PID)
        {
            KerbalTreeStructure Flight = KerbalSaveWorld._kerbalChildren.Where(o => o.Type == "FLIGHTSTATE")
                    .Single();
            for (int i = 0; i < Flight._kerbalChildren.Count; i++) {

                // The first property of each child is compared with PID, so every child of
                // FLIGHTSTATE must have at least one property.
                if (Flight._kerbalChildren[i].Properties[0].Value.Equals(PID)) {
                    List<KerbalProperty> crewReferences = new List<KerbalProperty>();
                    foreach(KerbalTreeStructure p in Flight._kerbalChildren[i]._kerbalChildren)
                    {
                        if (p.Type.Equals("PART")){
                            foreach (KerbalProperty prop in p.Properties) {
                                if (prop.Key.Equals("crew"))
                                {
                                    crewReferences.Add(prop);
                                }
                            }
                        }
                    }
                    // Crew entries are removed highest index first, so each RemoveAt uses an index
                    // that earlier removals have not shifted. For crew 2 and 5, entry 5 goes
                    // first, then 2.
                    crewReferences = crewReferences.OrderByDescending(o => Convert.ToInt32(o.Value)).ToList();
                    foreach(KerbalProperty p in crewReferences)
                    {
                        // The crew value is a position in the FLIGHTSTATE child list, so removing
                        // an entry shifts every later crew reference in every vessel down by one.
                        Flight._kerbalChildren.RemoveAt(Convert.ToInt32(p.Value));
                        for (int count = 0; count < Flight._kerbalChildren.Count; count++)
                        {
                            if (Flight._kerbalChildren[count].Type.Equals("VESSEL"))
                            {
                                foreach (KerbalTreeStructure c in Flight._kerbalChildren[count]._kerbalChildren)
                                {
                                    if (c.Type.Equals("PART"))
                                    {
                                        foreach (KerbalProperty prop in c.Properties)
                                        {
                                            if (prop.Key.Equals("crew")) {
                                                // Only references above the removed index move. With
                                                // index 2 removed, crew 5 becomes 4 and crew 1
                                                // stays.
                                                if (Convert.ToInt32(prop.Value) > Convert.ToInt32(p.Value))
                                                {
                                                    prop.Value = (Convert.ToInt32(prop.Value)-1).ToString();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The vessel was at position i before its crew entries were removed. Assuming
                    // they all came before it, it now sits at i minus the number removed.
                    Flight._kerbalChildren.RemoveAt(i - crewReferences.Count);
                    return true; 
                }
                
            }
            return false; 
        }
        public KerbalTreeStructure ReadVessel(string _vesselPath)
        {
            KerbalTreeStructure vessel = KerbalCrudeSaveReader.ReadAll(_vesselPath);
            return vessel;
        }
        public bool ReplaceVessel(KerbalTreeStructure _oldVessel, KerbalTreeStructure _newVessel) {
            try
            {
                // The new structure (or the one VESSEL of a FLIGHTSTATE) takes the place of the
                // old vessel, which must exist once in the world.
                if (_newVessel.Type == "FLIGHTSTATE")
                {
                    _newVessel = _newVessel._kerbalChildren.Where(o => o.Type.Equals("VESSEL")).Single();
                }
                var Flight = KerbalSaveWorld._kerbalChildren.Where(o => o.Type == "FLIGHTSTATE").Single();
                var worldVessel = Flight._kerbalChildren.Where(o => o.Properties[0].Value.Equals(_oldVessel.Properties[0].Value)).Single();
                Flight._kerbalChildren[Flight._kerbalChildren.IndexOf(worldVessel)] = _newVessel;
            }
            catch
            {
                return false;
            }
            return true; 
        }

        private static List<KeyValuePair<string, string>> findAllNodePropertyValuesByKeyRecursive(KerbalTreeStructure node, string key) {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            var properties = node.Properties.Where(p => p.Key.Equals(key)).ToList();
            foreach (var prop in properties) {
                list.Add(new KeyValuePair<string, string>(key, prop.Value));
            }
            foreach (var child in node._kerbalChildren){
                foreach (var kvp in findAllNodePropertyValuesByKeyRecursive(child, key))
                {
                    list.Add(kvp);
                }
            }
            return list; 
        }
        public static int replaceAllNodePropertyValuesByKeyAndValueRecursive(KerbalTreeStructure node, string key, string oldValue, string newValue) {
            int count = 0; 
            var properties = node.Properties.Where(p => p.Key.Equals(key)).ToList();
            foreach (var prop in properties)
            {
                if (prop.Value.Equals(oldValue))
                {
                    prop.Value = newValue;
                    count++; 
                }
            }
            foreach (var child in node._kerbalChildren)
            {
                count += replaceAllNodePropertyValuesByKeyAndValueRecursive(child, key, oldValue, newValue);
            }
            return count;
        }
        /// <summary>
        /// Sets the vessel ID to unique, and checks all node refs. 
        /// </summary>
        /// <param name="_Vessel">vessel to change</param>
        /// <param name="_World">world to check against</param>
        /// <returns>fixed vessel</returns>
        public static KerbalTreeStructure RandomizeVesselId(KerbalTreeStructure _Vessel, KerbalTreeStructure _World) {
            try {
                var worldReferences = findAllNodePropertyValuesByKeyRecursive(_World, "uid");
                worldReferences.AddRange(findAllNodePropertyValuesByKeyRecursive(_World, "rooUid"));
                worldReferences.AddRange(findAllNodePropertyValuesByKeyRecursive(_World, "dockUid"));

                var vesselReferences = findAllNodePropertyValuesByKeyRecursive(_Vessel, "uid");
                vesselReferences.AddRange(findAllNodePropertyValuesByKeyRecursive(_Vessel, "rooUid"));
                vesselReferences.AddRange(findAllNodePropertyValuesByKeyRecursive(_Vessel, "dockUid"));

                List<KeyValuePair<string, string>> replacementUIDS = new List<KeyValuePair<string, string>>();
                var takenReferences = worldReferences.Concat(vesselReferences).ToList();

                foreach (var vKvp in vesselReferences)
                {
                    foreach (var worldKvp in worldReferences) {
                        // A vessel value that matches several world entries adds one replacement
                        // pair per match. Each pair finds a different free value because earlier
                        // pairs count as taken.
                        if (vKvp.Value.Equals(worldKvp.Value)) {
                            string ReplacementUID = vKvp.Value;
                            bool collision = true;
                            while (collision)
                            {
                                // Clashing ids are treated as numbers and raised by one until they
                                // are free in the world, the vessel and earlier replacements. For
                                // example, 100 becomes 101 if 101 is unused.
                                ReplacementUID = (Convert.ToDouble(ReplacementUID) + 1.0).ToString();
                                collision = CheckForCollision(takenReferences, ReplacementUID, replacementUIDS);
                            }
                            replacementUIDS.Add(new KeyValuePair<string, string>(vKvp.Value, ReplacementUID));
                        }
                    }
                }
                int count = 0; 
                foreach (var replacement in replacementUIDS)
                {
                    // Every pair is applied to uid, rooUid and dockUid alike, so links between
                    // parts follow the renamed ids.
                    count += replaceAllNodePropertyValuesByKeyAndValueRecursive(_Vessel, "uid", replacement.Key, replacement.Value);
                    count += replaceAllNodePropertyValuesByKeyAndValueRecursive(_Vessel, "rooUid", replacement.Key, replacement.Value);
                    count += replaceAllNodePropertyValuesByKeyAndValueRecursive(_Vessel, "dockUid", replacement.Key, replacement.Value);
                }
                Console.WriteLine("Number of replacements" + count.ToString());
                return _Vessel;
            }
            catch (Exception) {
                return null; 
            }
        }

        private static bool CheckForCollision(List<KeyValuePair<string, string>> takenUIDs, string CheckUID, List<KeyValuePair<string, string>> replacementUIDS)
        {
            // find if a taken UID of the world or the vessel collides
            foreach (var takenUID in takenUIDs) {
                if (CheckUID.Equals(takenUID.Value)) {
                    return true;
                }
            }
            // find if replacement UID's collide
            foreach (var rpUID in replacementUIDS)
            {
                if (CheckUID.Equals(rpUID.Value))
                {
                    return true;
                }
            }
            return false; 
        }

        /// <summary>
        /// import a vessel into a world with kerbal crew saving in
        /// </summary>
        /// <param name="_vessel">vessel structure to import </param>
        /// <returns>success or failure</returns>
        public bool ImportVessel(KerbalTreeStructure _vessel)
        {
            var Flight = KerbalSaveWorld._kerbalChildren.Where(o => o.Type == "FLIGHTSTATE").Single();
            // The second FLIGHTSTATE property is read, so FLIGHTSTATE needs at least two
            // properties or this throws.
            var universe = Flight.Properties[1].Value;
            var vesselPart = _vessel._kerbalChildren.Where(o => o.Type.Equals("VESSEL")).Single();
            // modify the import file...
            List<KerbalProperty> crewReferences = new List<KerbalProperty>();
            foreach (var tree in vesselPart._kerbalChildren) {
                if (tree.Type.Equals("PART"))
                {
                    foreach (var prop in tree.Properties)
                    {
                        if (prop.Key.Equals("crew"))
                        {
                            crewReferences.Add(prop);
                        }
                    }
                }
                if (tree.Type.Equals("ACTIONGROUPS")) {
                    foreach(var prop in tree.Properties) {
                        // Each action group value keeps its first comma-separated field and has
                        // its second field set to 0.
                        var results = prop.Value.Split(',');
                        prop.Value = results[0] + ", 0";
                    }
                }
            }
            // Crew references are taken in crew index order, the order their blocks are inserted.
            crewReferences = crewReferences.OrderBy(o => Convert.ToInt32(o.Value)).ToList();
            int count = Flight._kerbalChildren.Count(o => o.Type == "CREW");
            // Crew blocks in the import file are matched by position, and one is inserted
            // once for each crew reference that equals its index.
            List<KerbalTreeStructure> importedCrew = _vessel._kerbalChildren.Where(o => o.Type == "CREW").ToList();
            for(int i=0;i<importedCrew.Count; i++)
            {
                foreach(var prop in crewReferences)
                {
                    if (prop.Value.Equals(Convert.ToString(i)))
                    {
                        // Imported crew are inserted right after the existing CREW
                        // entries, so each takes a contiguous index from the old crew
                        // count upward.
                        Flight._kerbalChildren.Insert(count, importedCrew[i]);
                        count++;
                    }
                }
            }
            var vesselID = vesselPart.Properties[0].Value;

            foreach (var tree in vesselPart._kerbalChildren)
            {
                if(tree.Type.Equals("PART"))
                {
                    foreach (var prop in tree.Properties)
                    {
                        if (prop.Key.Equals("crew"))
                        {
                            foreach (var kProp in crewReferences)
                            {
                                if (prop.Value.Equals(kProp.Value))
                                {
                                    // Each crew reference is rewritten to its block's new
                                    // index: the first new index plus its place in index
                                    // order. With 4 existing crew and parts listing crew 1
                                    // then 0, count is 6 with 2 references, giving 5 and 4.
                                    prop.Value=(count - crewReferences.Count + crewReferences.IndexOf(prop)).ToString();
                                    break; 
                                }
                            }
                        }
                    }
                }
            }
            Flight._kerbalChildren.Add(vesselPart);
            // Success is judged by finding a FLIGHTSTATE vessel whose string form equals the
            // imported one.
            bool contains = false;
            foreach (var child in Flight._kerbalChildren.Where(o => o.Type == "VESSEL"))
            {
                if (child.ToString().Equals(vesselPart.ToString()))
                {
                    contains = true;
                    break;
                }
            }
            return contains;
        }
        /// <summary>
        /// import a vessel into a world with kerbal crew saving in
        /// </summary>
        /// <param name="_vesselPath">path to vessel to import</param>
        /// <returns>success or failure</returns>
        public bool ImportVessel(string _vesselPath)
        {
            KerbalTreeStructure vessel = KerbalCrudeSaveReader.ReadAll(_vesselPath);
            return ImportVessel(vessel);
        }
        



    }
}
