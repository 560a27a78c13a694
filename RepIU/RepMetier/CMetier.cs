using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using RenviNex;
using RenviNex.Replication;
using RepCommon.Constantes;

namespace RepMetier
{
    // Objet métier : ses tables (NewClass) sont lues en SQL sur la connexion du contexte et écrites par le réplicateur.
    public abstract class CMetier
    {
        // Une erreur de contrôle (code de ListCheckData) que le gestionnaire peut laisser passer.
        public class CheckDataEventArgs : EventArgs
        {
            public int Erreur;
            public bool ForceValidation;
        }

        public bool TransactionClient = true;
        public RepPriorities RepPriorities = RepPriorities.Normale;
        private readonly TClassTable[] _Tables;

        protected CMetier()
        {
            // Called from the base constructor, so the derived constructor body has not run yet.
            // _Tables[0] is the principal table, and the members below assume it exists.
            _Tables = NewClass(null, new ContexteCMetier(this));
        }

        protected abstract TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier);

        // Codes des données manquantes ou fausses ; vide si l'objet peut être sauvegardé.
        public virtual List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public bool CheckData(ContexteMetier ctx, out List<int> Erreurs)
        {
            Erreurs = ListCheckData(ctx);
            return Erreurs.Count == 0;
        }

        public bool IsCreation() => _Tables[0].IsCreation;

        public RepPriorities GetRepPriorities()
        {
            return RepPriorities;
        }

        public TClassTable GetPrincipalMagicField()
        {
            return _Tables[0];
        }

        public bool Load(ContexteMetier ctx, params ChampWhere[] Conditions)
        {
            return _Tables[0].Read(ctx, Conditions);
        }

        public Instructions InstructionDelete()
        {
            Instructions res = new Instructions();
            // Rows that were never saved produce no delete instruction.
            foreach (TClassTable t in _Tables)
            {
                t.Delete();
                t.AddInstructions(res);
            }
            return res;
        }

        // Mise en quarantaine (ou sortie) de la ligne No de la table principale, comme CronTache.InstructionDelete.
        public Instruction InstructionDelete(string No, RepCommon.TypeQuarantaine Quarantaine)
        {
            return new InstructionQuarantaine(_Tables[0].Ref.Table, No, Quarantaine);
        }

        // Instructions envoyées avec les écritures de l'objet, après elles (mises à jour qu'elles entraînent).
        protected virtual void AddInstructionsSuite(ContexteMetier ctx, Instructions Liste)
        {
        }

        // Vérifie puis envoie les écritures au réplicateur ; en création, relit la clé rendue.
        public NoReturns Sauvegarde(ContexteMetier ctx, bool Controle = true)
        {
            List<int> erreurs;
            // With Controle false, ListCheckData is not called.
            if (Controle && !CheckData(ctx, out erreurs))
                throw new LException("Données incorrectes pour {0} : erreurs {1}", GetType().Name, string.Join(", ", erreurs));
            Instructions liste = new Instructions();
            List<TClassTable> crees = new List<TClassTable>();
            foreach (TClassTable t in _Tables)
                t.AddInstructions(liste, crees);
            AddInstructionsSuite(ctx, liste);
            // If nothing is to be written, the replicator is not called and res is null. The rows
            // are still marked saved below.
            NoReturns res = liste.Count == 0 ? null : ctx.SendToReplicateur(liste, RepPriorities);
            // Chaque ligne créée prend, dans l'ordre, le numéro rendu pour sa table qui n'est pas celui d'une ligne connue.
            List<TClassTable> lignes = _Tables.SelectMany(t => t.Arbre()).ToList();
            // Returns whose number is 0 are not matched to any row.
            List<NoReturn> nos = res?.ListReturn.Where(r => r.No_Interne != 0).ToList() ?? new List<NoReturn>();
            foreach (TClassTable t in crees)
            {
                // A number already held by a loaded row of that table comes from an update. For
                // example, with a loaded detvte row 12 and two new ones, the returns 12, 40, 41
                // give the new rows 40 and 41. NomTable is compared with the table name in lower
                // case.
                NoReturn r = nos.FirstOrDefault(x => x.NomTable == t.Ref.Table.ToLower() && !lignes.Any(l => !l.IsCreation && l.Ref.Table == t.Ref.Table && Convert.ToInt64(l[l.Ref.Cle]) == x.No_Interne));
                // Removed so the next created row of the same table takes the next number.
                nos.Remove(r);
                // If nothing matches, the row stays in creation.
                t.Sauve(r?.No_Interne ?? 0);
            }
            foreach (TClassTable t in lignes)
                t.Sauve(0);
            return res;
        }
    }
}
