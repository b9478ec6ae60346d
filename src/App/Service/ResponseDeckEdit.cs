/*
 * Reply from "deck/edit" with a result code and the active deck.
 */
namespace App.Service
{
    public class ResponseDeckEdit : CommonResponse
    {
		public int result;
		public int active_deck;
	}
}
