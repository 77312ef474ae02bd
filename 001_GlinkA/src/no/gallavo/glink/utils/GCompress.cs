/*
 * Compresses a byte buffer in place with a run-length scheme, and expands it again. Compress walks
 * the input from its last byte to its first. At each position it emits a four-byte group repeat, a
 * two-byte pair repeat, a single-byte run or a literal, and every token except a literal starts
 * with ESC (16) and a code byte. Tokens are staged backwards in a 1024-byte buffer and flushed
 * into consumed space at the top of buf, so Uncompress also reads and writes from the end.
 */
using System;



namespace no.gallavo.glink.utils
{
	public class GCompress
	{
		private int m_lborder;
		private int m_oindex;
		private int m_dindex;
		private int lindex;
		private int llindex;
		private int li;
		private int li2;
		private int len;
		private int ulen;
		private int state;

		private byte uc;
		private byte c1;
		private byte c2;
		private byte c3;
		private bool m_unptr;
		private byte[] m_olbuf;
		private byte[] m_obuf;

		private const int BASE = 0;
		private const int LI = 1;
		private const int LA = 2;
		private const int LL = 3;
		private const int RLA = 4;
		private const int RLA2 = 5;
		private const int RLA3 = 6;
		private const int RLA4 = 7;
		private const int RLL34 = 8;
		private const int ESC = 16;
		private const int MAXLST = 4000;

		/// <summary>
		/// Rutine som komprimerer en buffer, i buf med lengde inLen. Komprimert data er på samme plass, men er kortere enn inLen.
		/// </summary>
		public int Compress(byte[] buf, int inLen)
		{			
			// Staging fills downward; m_dindex is the index of the last byte written, so 1024
			// means empty.
			m_dindex = 1024; // siste posisjon skrevet
			m_lborder = inLen - 1;
			m_oindex = inLen;

			c1 = (byte)0; 
			c2 = (byte)0;
			c3 = (byte)0;

			m_olbuf = new byte[1024];
			m_obuf = buf;
			
			//composition loop
			while(m_lborder >= 0)		 
			{
				uc = m_obuf[m_lborder];

				lindex=m_lborder-1;

				// søk etter like tegn i inputstrenger, lindex går bakfra
				li=m_lborder-66;
				if(li<-1)			  
					li=-1;

				// Counts up to 66 equal bytes ending at m_lborder, so li2 is that run length, e.g.
				// 5 for five trailing spaces.
				while(lindex>li && m_obuf[lindex]==uc) 
				{
					lindex--;
				}
				
				li2=m_lborder-lindex; 

				// is there a long run of identical bytes
				if ((m_lborder > 4) && (li2 == 1) && (m_obuf[m_lborder-2] == uc))  // jumpping character check
				{
					lindex = m_lborder-2;
					c1 = m_obuf[m_lborder-1];
					li= m_lborder-132;
					if(li< 0)
						li=0;
					while(lindex>li && m_obuf[lindex] == uc && m_obuf[lindex - 1] == c1)
					{
						lindex-=2; // skipp consecutive
					}
					// Each matched pair is (c1, uc); if the pairs ending at m, m-2 and m-4 match
					// and the one at m-6 does not, lindex stops at m-6 and ulen is 3.
					ulen = (m_lborder - lindex) / 2;
				}
				else
				{
					ulen = 0;
				}

				if ((m_lborder > 6) && (li2 < 4) && (ulen < 2) && // Konsekutiv series ?
					(m_obuf[m_lborder-4] == uc ))
				{
					// #rla4 jump mode med lange serier med 4
					lindex = m_lborder - 4;
					c1 = m_obuf[m_lborder - 1];
					c2 = m_obuf[m_lborder - 2];
					c3 = m_obuf[m_lborder - 3];
					li = m_lborder -(4 + 256);
					// Keeping li at 2 or more keeps lindex - 3 inside the buffer.
					if (li < 2)
					{
						li = 2;
					}

					while((lindex > li) &&
						(m_obuf[lindex] == uc &&
						m_obuf[lindex - 1] == c1 &&
						m_obuf[lindex - 2] == c2 &&
						m_obuf[lindex - 3] == c3
						))
					{
						lindex -= 4;
					}
					llindex = (m_lborder - lindex)/4;
				}
				else
				{
					llindex =0;
				}

				// A four-byte repeat of two or more groups wins, then a pair repeat of three or
				// more pairs, then runs and literals; the code 62 + count falls in 64..127.
				if(llindex > 1)
				{
					if(llindex > 65)
					{
						llindex = 65;
					}
					m_lborder -= llindex * 4;
					save_it(ESC);
					save_it((byte)(62 + llindex));
					save_it(uc);
					save_it(c1);
					save_it(c2);
					save_it(c3);
				}

				else if(	ulen > 2)
				{
					// #jump
					if (ulen > 66)
					{
						ulen = 66;
					}
					m_lborder -= ulen * 2;
					save_it(ESC); // rla3
					save_it((byte)(125 + ulen));
					save_it(uc);
					save_it(c1);
				}

				else 
				{
					// Normal write
					switch (li2) 
					{ // rla, run length
					case 1:
						break;
					// A run of two becomes two literals; two ESC bytes become ESC, 32, ESC, which
					// Uncompress reads as a fill of length 2.
					case 2: 
						// Dobbel Konsekutiv
						m_lborder -= 2;
						save_it(uc); // rla2
						if (uc == ESC)
						{
							save_it(32);
							save_it(ESC);
						}
						else
						{
							save_it(uc);
						}
						continue;
					default:
						// Runs of three or more are coded by byte: zeros as 192..255, spaces as
						// 1..31, others as 33..63 followed by the byte; longer runs are cut, and
						// the rest is handled on later passes.
						switch (uc)
						{
						case 0:
							if (li2 > (33 + 33))
							{
								li2 = 33 + 33;
							}
							m_lborder -= li2;
							save_it(ESC); // rla
							save_it((byte)(189 + li2));
							continue;
						case 32:
							if (li2 > 33)
							{
								li2 = 33;
							}
							m_lborder -= li2;
							save_it(ESC); // rla
							save_it((byte)(li2 - 2));
							continue;
						default:
							if (li2 > 33)
							{
								li2 = 33;
							}
							m_lborder -= li2;
							save_it(ESC); // rla
							save_it((byte)(30 + li2));
							save_it(uc);
							continue;
						}
					}
					m_lborder--;
					save_it(uc);
					if (uc == ESC)
					{
						// The trailing 0 lets the decoder tell a literal ESC from a token.
						save_it(0); // dobbelt for rlea
					}
				}
			}

			// Fails if a flush would have overwritten unread input, or if the leftover staged
			// bytes exceed the room below the flushed blocks.
			if (m_unptr || (1024 - m_dindex) > m_oindex) {// hvis minne var utilstrekkelig
				return -1;
			}

			// ferdig med den store loopen
			Array.Copy(m_olbuf, m_dindex, m_obuf, 0, (1024 - m_dindex));
			Array.Copy(m_obuf, m_oindex, m_obuf, 1024 - m_dindex, (inLen - m_oindex));
			
			// Example: two flushed blocks (m_oindex = inLen - 2048) and m_dindex = 724 give 300 +
			// 2048 = 2348.
			return 1024 - m_dindex + inLen - m_oindex;
		}


		private void save_it(byte c1)
		{
			m_dindex--;
			if (m_dindex < 0) 
			{
				m_oindex -= 1024;
				// A flushed block must lie wholly above m_lborder, the highest input byte not yet
				// consumed.
				if (m_oindex < 0 || m_oindex <= m_lborder)
				{
					m_unptr = true;
				}
				else
				{
					Array.Copy(m_olbuf, 0, m_obuf, m_oindex, 1024);
				}
				m_dindex = 1023;
			}
			m_olbuf[m_dindex] = c1;
		}

		/// <summary>
		/// Writes otLen bytes downward from otLen - 1, so buf must hold at least otLen bytes; state
		/// carries a token across the bytes that follow ESC.
		/// </summary>
		public bool Uncompress(byte[] buf, int inLen, int otLen)
		{
			state = BASE;
			m_obuf = buf;
			m_lborder = inLen;
			m_dindex = otLen;
			c1 = 0;
			c2 = 0;
			c3 = 0;
			len = 0;

			while (m_lborder > 0) // composition loop
			{
				m_lborder--;
				uc = m_obuf[m_lborder];
				int x = uc & 0xFF;

				switch(state) 
				{
				default:
				case BASE: // start state
					if (x == ESC) 
					{ // Escape
						state = LI;
					}
					else
					{
						save_it_noesc(uc);
					}
					break;
				case LI:
					state = BASE;
					if (x == 0) 
					{ // esc nul, is escape
						save_it_noesc(ESC);
					}
					else if (x >= 1 && x <= 31)
					{
						for (int i=1; i<= x+2;i++)
						{
							save_it_noesc(32);
						}

					}
					else if (x >= 32 && x <= 63) // insert sequence
					{ 
						len = x-30;
						state = LA;
					}
					else if (x >= 64 && x <= 127)
					{ // RLA
						len = x - 62;
						state = RLA2;
					}
					else if (x >= 128 && x <= 191)
					{ // Jump
						len = x - 125;
						state = LL;
					}
					else
					{ // x <= 255
						for (int i=1; i<=(x-189);i++)
						{
							save_it_noesc(0);  // repeated nulls
						}
					}
					break;
				case LA:
					state = BASE;
					for (lindex = 1; lindex <= len; lindex++)
					{
						save_it_noesc(uc);
					}
					break;
				// The first byte read is the pair's second byte; RLA then writes both, second byte
				// first, len times.
				case LL:
					state = RLA;
					c1 = uc;
					break;
				case RLA:
					state = BASE;
					for (lindex=1; lindex<=len; lindex++)
					{
						save_it_noesc(c1);
						save_it_noesc(uc);
					}
					break;
				case RLA2:
					state = RLA3;
					c1 = uc;
					break;
				case RLA3:
					state = RLA4;
					c2 = uc;
					break;
				case RLA4:
					state = RLL34;
					c3 = uc;
					break;
				case RLL34:
					state = BASE;
					for (lindex=1; lindex<=len; lindex++)
					{
						save_it_noesc(c1);
						save_it_noesc(c2);
						save_it_noesc(c3);
						save_it_noesc(uc);
					}
					break;
				}
			}
			// save_it_noesc drops bytes past the start of buf but still counts them, so overflow
			// returns false.
			return  (state == BASE) && (m_dindex == 0);

		}

		private void save_it_noesc(byte c1)
		{
			m_dindex--; // working back by byte  
			if (m_dindex >= 0) 
			{
				m_obuf[m_dindex] = c1;
			}
		}


			

	}
}
