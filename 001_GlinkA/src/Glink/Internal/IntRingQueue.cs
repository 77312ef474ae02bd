/*
 * Fixed-size circular FIFO of ints that holds at most n-1 values and, once full, overwrites the
 * oldest.
 */
namespace Glink.Internal
{
	class IntRingQueue
	{
		private int[] elm;
		private int n_max;
		private int first;
		private int last;

		public IntRingQueue(int n)
		{
			elm = new int[n];
			n_max = n;
			first = last = 0;
		}

		private int last_and_first(int i)
		{
			return (i + 1) % n_max;
		}
	
		public void Enqueue(int c)
		{
			elm[last] = c;
			last = last_and_first(last);
			// When last catches up to first the buffer is full, so first skips ahead and drops the
			// oldest value.
			if (last == first)
			{
				first = last_and_first(last);     
			}
		}

		public int Dequeue()
		{
			// An empty queue returns -1.
			int c = -1;
			if (first != last)
			{
				c = elm[first];
				first = last_and_first(first);
			}
			return c;
		}

		public bool HasItems()
		{
			return  !(first == last);
		}

	}

}
