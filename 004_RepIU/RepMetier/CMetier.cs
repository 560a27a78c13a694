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
        public bool TransactionClient = true;
        public RepPriorities RepPriorities = RepPriorities.Normale;
        private readonly TClassTable[] _Tables;

        protected CMetier()
        {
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

        public bool IsCreation => _Tables[0].IsCreation;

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
            foreach (TClassTable t in _Tables)
            {
                t.Delete = true;
                t.AddInstructions(res);
            }
            return res;
        }

        // Vérifie puis envoie les écritures au réplicateur ; en création, relit la clé rendue.
        public NoReturns Sauvegarde(ContexteMetier ctx, bool Controle = true)
        {
            List<int> erreurs;
            if (Controle && !CheckData(ctx, out erreurs))
                throw new LException("Données incorrectes pour {0} : erreurs {1}", GetType().Name, string.Join(", ", erreurs));
            Instructions liste = new Instructions();
            foreach (TClassTable t in _Tables)
                t.AddInstructions(liste);
            NoReturns res = liste.Count == 0 ? null : ctx.SendToReplicateur(liste, RepPriorities);
            foreach (TClassTable t in _Tables)
                t.Sauve(res?.ListReturn.Where(r => r.NomTable == t.Ref.Table).Select(r => r.No_Interne).FirstOrDefault() ?? 0);
            return res;
        }
    }
}
