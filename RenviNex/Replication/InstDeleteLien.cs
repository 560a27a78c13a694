/*
 * A delete instruction whose row is found through a link column named by ChampLieur instead of the
 * usual internal-number column; the name is lowercased on every assignment.
 */
using System;
using TemplateObjet;
using logger;
using RepCommon;
using System.Xml.Serialization;


namespace RenviNex.Replication
{
    public class InstDeleteLien : InstructionDelete
    {
        public InstDeleteLien() { }
        public InstDeleteLien(string table, string Numero,string ChampLieur)
            :base(table,Numero)
        {
            _ChampLieur = ChampLieur.ToLower();
        }

        protected string _ChampLieur = "";
        [XmlAttribute("ChLieur")]
        public string ChampLieur
        {
            get { return _ChampLieur; }
            set 
            { 
                _ChampLieur = value.ToLower(); 
            }
        }

        protected override void _InitEnvironement(Operation Operation)
        {
            base._InitEnvironement(Operation);
            // Assigned after the base initialisation, so this column is the one left in
            // _ChampInterne.
            _ChampInterne = _ChampLieur;
        }
    }
}
