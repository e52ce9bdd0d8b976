using KerbalSaveLibrary.Data;

namespace KerbalSaveLibrary.Control
{
    class KerbalSaveController
    {

        private string _savePath;
        public string SavePath {
            get { return _savePath; }
            set { _savePath = value; }
        }
        public bool LoadGame() {
            return LoadGame(_savePath);
        }
        /// <summary>
        /// This overload always returns false and never reads the path, so both LoadGame calls
        /// report failure.
        /// </summary>
        public bool LoadGame(string path) {
            return false;
            
        }



    }
}
