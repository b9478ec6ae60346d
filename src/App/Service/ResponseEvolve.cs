/*
 * Server response for evolution with the evolved unit, cash and changed decks.
 */
using System.Collections.Generic;
using App.Model;

namespace App.Service
{
	public class ResponseEvolve : CommonResponse
	{
		public UserRider after;
		public int cash;
		public List<Deck> decks;
	}
}
