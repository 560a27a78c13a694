/*
 * Contract between a list and the record form it opens: create or get the window, load a record by
 * reference, delete records, and report the active reference and whether the record was validated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;

namespace Listes
{
    // Fiche d'enregistrement qu'une liste (Browse) ouvre pour créer, modifier ou supprimer.
    public interface IBrowseRecordFormTemplate
    {
        List<long> TagSelect { get; }
        string[] No_Magasins { get; }
        VForm CreateRecordWindow(Form Parent);
        VForm GetWindow();
        void LoadData(object Ref, bool Clone = false, string NamePluginsAddons = "");
        void DeleteRecord(object[] reference, object[] Quarantaine, EventHandler WhenFinishCall);
        object GetActiveReference();
        bool GetIfRecordValidated();
        bool GetIfWantToBeRecalled();
        void SetAgainFlag(bool Value);
        void SetBrowseContext(object Data);
    }
}
