/*
 * NoReplicateur defaults to empty; Domain and SecuredPort are plain fields.
 */
namespace RenviNex {
    public class RepEnv {
        public string NoReplicateur = "";
        public string Domain;
        public int SecuredPort;
    }
}
