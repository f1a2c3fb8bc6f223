/*
 * Binary min-heap of windows kept in a list and keyed on Window.Min, so Pop returns the window
 * with the smallest end distance plus ro. Push adds at the end and sifts up; Pop moves the last
 * item to the root and sifts it down.
 */
using System.Collections.Generic;

namespace ELDEREX
{
    public class MinHeap
    {
        private List<Window> elements = new List<Window>();

        public int Count => elements.Count;

        // Pour exposer les windows en lecture
        public IEnumerable<Window> GetElements()
        {
            // Returns the live backing list in heap order, not sorted.
            return elements;
        }

        public void Push(Window item)
        {
            elements.Add(item);
            int i = elements.Count - 1;
            while (i > 0)
            {
                // The parent of index i is (i - 1) / 2, e.g. 5 → 2, and the children of i are 2i +
                // 1 and 2i + 2; an equal key stops the climb.
                int parent = (i - 1) / 2;
                if (elements[i].Min() >= elements[parent].Min())
                    break;

                Window tmp = elements[i];
                elements[i] = elements[parent];
                elements[parent] = tmp;
                i = parent;
            }
        }

        public Window Pop()
        {
            // An empty heap gives null.
            if (elements.Count == 0)
                return null;

            Window root = elements[0];
            elements[0] = elements[elements.Count - 1];
            elements.RemoveAt(elements.Count - 1);

            int idx = 0;
            while (true)
            {
                int left = idx * 2 + 1;
                int right = idx * 2 + 2;
                int smallest = idx;

                if (left < elements.Count && elements[left].Min() < elements[smallest].Min())
                    smallest = left;

                if (right < elements.Count && elements[right].Min() < elements[smallest].Min())
                    smallest = right;

                if (smallest == idx)
                    break;

                Window tmp = elements[idx];
                elements[idx] = elements[smallest];
                elements[smallest] = tmp;
                idx = smallest;
            }

            return root;
        }
    }
}
