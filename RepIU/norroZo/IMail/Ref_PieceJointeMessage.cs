/*
 * Defines the piece_jointe_imessage table as an association-type insert/write. When it is built,
 * it attaches an attachment class table and leaves only four fields read-write. Each new class
 * table takes its nom value from the incoming data.
 */
using System;
using RepClient;
using RepCommon;
using RepGestionSQL;

namespace norroZo.IMail {
	internal class Ref_PieceJointeMessage: RepMetier.TRefTable
	{
		public Ref_PieceJointeMessage():
			base( "piece_jointe_imessage" ) {
			TypeInsWrite = RepMetier.TypeInsWrite.Assoc;

			EvConstruction += ( sender, e ) => {
				new RepMetier.TClassTable( e.Parent, new Ref_PieceJointe() );

				// dans ce cas on utilise la route personnalisée des ev construction 

				e.Parent.Comportement.ForceAll( TypeRW.None );

				// ForceAll has just reset every field to None, so this call must come after it for
				// these four fields to be the only writable ones.
				e.Parent.Comportement.Force( 
					TypeRW.ReadWrite, 
					"no_piece_jointe_imessage", 
					"no_imessage", 
					"no_piece_jointe", 
					"nom"
				);
			};

			EvAddNewClassTable += ( sender, e ) => {
				// Champs must be an Object array, or the cast throws; its first element becomes
				// nom.
				e.ClassTable[ "nom" ] = ( ( Object[] ) e.Champs )[ 0 ];
			};
		}
	}
}
