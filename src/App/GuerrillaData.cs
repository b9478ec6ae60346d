/*
 * Groups guerrilla entries by id, several per id, and picks the entry of a group that is currently
 * in session.
 */
using System.Collections.Generic;
using App.Model;

namespace App
{
    public class GuerrillaData : BaseData<int, List<Guerrilla>, Guerrilla>
    {
        protected override void AddModel( Guerrilla model ) {
            List<Guerrilla> list;
            if ( !dictionary.TryGetValue( model.id, out list ) ) {
                list = new List<Guerrilla>();
                dictionary.Add( model.id, list );
            }
            list.Add( model );
        }

        public Guerrilla FindInSessionById(int id ) {
            // Id 0 returns null at once; an unknown group or a group with no entry in session also
            // gives null. Otherwise the first in-session entry in list order is returned.
            if ( id == 0 ) {
                return null;
            }
            var guerrillagroup = GetByKey( id );
            Guerrilla tempGuerrilla =  ( guerrillagroup != null ) ? guerrillagroup.Find( x => x.IsInSession() ) : null;
            return tempGuerrilla;
        }
    }
}
