/*
 * Tracks a text selection on a Markable surface, from a "from" cell (cfx, cfy) to a "to" cell
 * (ctx, cty). startMark anchors the selection at a point, and moveMark extends it from that anchor
 * while it is active, keeping "from" before "to". In stream mode a selection wraps across rows; in
 * rectangle mode it spans columns and rows independently. After each change, the board is asked to
 * repaint the band of rows that covers both the old and the new selection.
 */
using System;
using no.gallavo.glink;
using no.gallavo.glink.ext;

namespace no.gallavo.glink.utils
{
	public class Marker
	{
		/// <summary>
		/// Anchor cell where the current drag began, against which moveMark orders the two ends.
		/// </summary>
		int beginX;
		int beginY;

		int cfx, cfy, ctx, cty;			// Marked from and to coordinates
		bool active;
		bool rectangle;
		Markable board;
		GlinkMain mainClass;

		public Marker (GlinkMain glmain, Markable parent, int x1, int y1, int x2, int y2)
		{
			this.cfx = x1;
			this.ctx = x2;
			this.cfy = y1;
			this.cty = y2;
			active = false;
			board = parent;
			mainClass = glmain;
			rectangle = false;
		}

		public void startMark (Point p)
		{
			// The rectangle setting is read when marking starts, so it stays fixed for the whole
			// drag.
			rectangle = mainClass.config.screen.markRectangles;
			active = true;
			int X = p.X;
			int Y = p.Y;
			beginX = X;
			beginY = p.Y;
			// Repaints the rows of the previous selection before it collapses to the single
			// starting cell.
			localMarkUpdate (cfy, cty, cfy, cty);
			cfx = ctx = X;
			cfy = cty = Y;

		} // end startMark

		public void stopMark ()
		{
			active = false;
		} // end stopMark

		public void moveMark (Point p)
		{
			if (!active) {
				return;
			}
			int nX = p.X;
			int nY = p.Y;
			// Saves the old top and bottom rows so the repaint also clears what the previous
			// selection covered.
			int oldy1 = cty;
			int oldx1 = cfy;
			if (!rectangle) {
				// A pointer on the anchor row but to its left runs the selection from the pointer
				// to the anchor. With the anchor at (10,5) and the pointer at (3,5), the result is
				// from (3,5) to (10,5).
				if (nY == beginY && nX < beginX) {
					if (nX != cfx) {
						cfx = nX;
					}
					if (nY != cfy) {
						cfy = nY;
					}
					ctx = beginX;
					cty = beginY;
				} else if (nY < beginY) {
					if (nY != cfy) {
						cfy = nY;
					}
					if (nX != cfx) {
						cfx = nX;
					}
					ctx = beginX;
					cty = beginY;
				} else {
					if (nX != ctx) {
						ctx = nX;
					}
					if (nY != cty) {
						cty = nY;
					}
					cfx = beginX;
					cfy = beginY;
				}
			} else {
				// In rectangle mode, rows and columns are ordered separately. With the anchor at
				// (10,5) and the pointer at (4,8), the selection spans columns 4 to 10 and rows 5
				// to 8.
				if (nY <= beginY) {
					if (nY != cfy) {
						cfy = nY;
					}
					cty = beginY;
				} else {
					if (nY != cty) {
						cty = nY;
						cfy = beginY;
					}
				}
				if (nX <= beginX) {
					if (nX != cfx) {
						cfx = nX;
					}
					ctx = beginX;
				} else {
					if (nX != ctx) {
						ctx = nX;
						cfx = beginX;
					}
				}
			}
			localMarkUpdate (oldx1, oldy1, cfy, cty);
		} // end moveMark

		/// <summary>
		/// Sets the selection directly and ends any drag. The repaint covers both the old and the
		/// new rows.
		/// </summary>
		public void setMark (int fx, int fy, int tx, int ty)
		{
			int oty = cty;
			int ofy = cfy;
			rectangle = mainClass.config.screen.markRectangles;
			cfx = fx;
			cfy = fy;
			ctx = tx;
			cty = ty;
			localMarkUpdate (oty, ofy, cfy, cty);
			stopMark ();
		} // end setMark

		void localMarkUpdate (int c1, int c2, int c3, int c4)
		{
			// Repaints from the smallest to the largest of the four rows given. With old rows 2 to
			// 4 and new rows 6 to 7, rows 2 through 7 are updated.
			int x1 = Math.Min (Math.Min (c1, c4), Math.Min (c2, c3));
			int x2 = Math.Max (Math.Max (c1, c4), Math.Max (c2, c3));
			board.updateMark (x1, x2);
		} // end localMarkUpdate


		public Point getMarkStart ()
		{
			return new Point (cfx, cfy);
		}

		public Point getMarkEnd ()
		{
			return new Point (ctx, cty);
		}

		/// <summary>
		/// Reports whether a non-empty selection exists, not whether a drag is in progress. In
		/// rectangle mode only the column span counts.
		/// </summary>
		public bool isActive ()
		{
			if (rectangle) {
				return (cfx != ctx);
			} else {
				return (cfy != cty) || (cfx != ctx);
			}
		} // end isActive

		public bool isRectangle ()
		{
			return rectangle;
		} // end isRectangle

		public bool pointInMark (int x, int y)
		{
			if (cfx == ctx && cfy == cty) {
				return false;
			}
			if (rectangle) {
				// In rectangle mode the right column is exclusive and the bottom row inclusive.
				return (x >= cfx && x < ctx) && ((y >= cfy) && (y <= cty));
			} else {
				if (cfy == cty) {
					return (y == cfy && x >= cfx && x < ctx);
				} else {
					// First top line
					if (y == cfy && x >= cfx) {
						return true;
					}
					if (y == cty && x < ctx) {
						return true;
					}
					// Then corpus
					if (y > cfy && y < cty) {
						return true;
					}
				}
			}
			return false;
		} // end pointInMark
	}
}
