/*
 * Represents a cell on a staggered battle grid, where even columns hold 3 rows and odd columns
 * hold 4, and converts between cell indexes and 2D positions. The constructor caps Y for the
 * column, so the + and - operators also produce capped results. Equality compares both indexes by
 * value.
 */
using UnityEngine;
using System;

namespace BattleScene.Logic {
	public class BattleIndexes {
		public const float ChipScale    = 1.15f;
		public const float OrgWidth     = 1.3f;
		public const float OrgSize      = 0.919f;
		public const float OrgCharOffsetX = 0.45f;
		public const float OrgCharOffsetY = -0.45f;
		public const float GridSize     = 1.05685f;
		public const float GridWidth    = 1.495f;
		public const float CharOffsetX  = 0.5175f;
		public const float CharOffsetY  = -0.5175f;
		private const float OffsetX = 0f;
		private const float OffsetY = 0.211370f;
		// Y座標
		public const int OddLineMax     = 4;
		public const int EvenLineMax    = 3;
		public const int ChipLineMax    = OddLineMax + EvenLineMax;

		public int IndexX;
		public int IndexY;

		public BattleIndexes( int x, int y ) {
			IndexX  = x;
			// The parity test treats any nonzero remainder as odd, so negative odd X (remainder
			// -1) also gets OddLineMax.
			int yMax = ( ( x % 2 ) == 0 ) ? EvenLineMax : OddLineMax;
			if( y >= yMax ){
				Debug.LogError( "y(" + y + ") less than " + yMax + " (x = " + x + ")" );
			}
			// Only the upper bound is capped: y=5 in column 0 becomes 2 after logging the error,
			// but a negative Y is kept as it is.
			IndexY  = Math.Min( y, yMax-1 );
		}
		public BattleIndexes( BattleIndexes indexes ) : this( indexes.IndexX, indexes.IndexY ) {}
		public static BattleIndexes operator +( BattleIndexes a, BattleIndexes b ) {
			return new BattleIndexes( a.IndexX+b.IndexX, a.IndexY+b.IndexY );						
		}
		public static BattleIndexes operator -( BattleIndexes a, BattleIndexes b ) {
			return new BattleIndexes( a.IndexX-b.IndexX, a.IndexY-b.IndexY );						
		}
		
		/// <summary>
		/// This checks for null with ReferenceEquals, because using == here would call this
		/// operator again and recurse forever.
		/// </summary>
		public static bool operator ==( BattleIndexes a, BattleIndexes b ) {
			if( ReferenceEquals( a, null ) && ReferenceEquals( b, null ) ){
				return true;
			}
			if( ReferenceEquals( a, null ) || ReferenceEquals( b, null ) ){
				return false;
			}
			return ( ( a.IndexX == b.IndexX ) && ( a.IndexY == b.IndexY ) );	
		}
		public static bool operator !=( BattleIndexes a, BattleIndexes b ) {
			return !( a == b );
		}
		
		public override bool Equals(object obj) {
			BattleIndexes indexes = obj as BattleIndexes;
			if( ReferenceEquals( indexes, null ) ) { return false; }
			return ( IndexX == indexes.IndexX ) && ( IndexY == indexes.IndexY );
		}
		public override int GetHashCode() {
			// X fills the low bits and Y is shifted 16 bits up, so (1,0) and (0,1) hash to 1 and
			// 65536.
			return IndexX ^ ( IndexY << 16 );
		}
		
		public int ConvertChipLine() {
			// This interleaves the columns into one line count. Even columns map to odd lines and
			// odd columns to even lines, so x=2,y=1 gives 3 and x=1,y=1 gives 2.
			return ( IndexY * 2 + 1 - Mathf.Abs( IndexX % 2 ) );
		}

		public override string ToString() {
			return "Indexes("+IndexX+", "+IndexY+")";
		}
		public Vector2 ToPosition(){
			return GetGridToPosition(this);
		}
		public static BattleIndexes CreateFrom( Vector2 pos ){
			return GetPositionToGrid(pos);
		}

		private static Vector2 GetGridToPosition( BattleIndexes indexes ){
			// X
			float x = 0.0f;
			float y = 0.0f;
			x = indexes.IndexX * GridSize;
			// Y
			if( ( indexes.IndexX % 2 ) == 0 ){
				// For an even column, x=2,y=1 gives position (2.1137, 0).
				y = ( indexes.IndexY -1 ) * GridSize * 2.0f;
			} else {
				y = indexes.IndexY * GridSize * 2.0f - 3.170550f;
			}
			
			// Grid
			Vector2 grid = new Vector2( x, y );
			// Each conversion is checked by converting the position back to indexes, and a
			// mismatch is logged. The position is still returned.
			if( indexes != GetPositionToGrid( grid ) ){
				Debug.LogError("UnMatched "+indexes + " != "+GetPositionToGrid( grid )+" pos "+grid.x+", "+ grid.y  );
			}
			return grid;
		}

		private static BattleIndexes GetPositionToGrid( Vector2 vec ){
			int x = 0;
			int y = 0;
			// This picks a band of height GridSize from the shifted Y. The parity of the band then
			// chooses the column parity and the X formula below.
			int offset_y = Mathf.Abs( Mathf.FloorToInt( ( vec.y + OffsetY + 3.170550f) / GridSize ) );
			// Even
			if( ( offset_y % 2 ) == 0 ){
				y = offset_y / 2;
				int tmp_x = Mathf.FloorToInt( vec.x / 2.11370f );
				x = (tmp_x * 2) + 1;
			} else {
				y = ( offset_y -1 ) / 2;
				int tmp_x = Mathf.FloorToInt( ( vec.x + GridSize ) / 2.11370f );
				x = (tmp_x * 2);
			}
			return new BattleIndexes( x, y );
		}
	}
}
