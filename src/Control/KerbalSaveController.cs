/*
 * Loads a save file into a tree held on the controller and reports success as a bool rather than
 * an exception; the parameterless load reads the path stored in SavePath.
 */
using KerbalSaveLibrary.Data;
using KerbalSaveLibrary.Model;

namespace KerbalSaveLibrary.Control
{
    class KerbalSaveController
    {

        private string _savePath;
        public string SavePath {
            get { return _savePath; }
            set { _savePath = value; }
        }
        private KerbalTreeStructure _kerbalSaveWorld;
        public KerbalTreeStructure KerbalSaveWorld {
            get { return _kerbalSaveWorld; }
            set { _kerbalSaveWorld = value; }
        }
        public bool LoadGame() {
            return LoadGame(_savePath);
        }
        public bool LoadGame(string path) {
            try
            {
                _kerbalSaveWorld = KerbalCrudeSaveReader.ReadAll(path);
            }
            catch
            {
                // Any failure while reading leaves the previously loaded tree in place.
                return false;
            }
            return true;
            
        }



    }
}
