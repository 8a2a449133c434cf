using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SolvaRel.Utility
{
    /// <summary>
    /// A two dimensional grid of items indexed by [x, y]; cells without an item hold the default value.
    /// Enumerates its items row by row.
    /// </summary>
    public class Grid2<T> : IEnumerable<T>
    {
        public Grid2(int width, int height) : this(width, height, default(T)) { }

        public Grid2(Size size, T defaultValue) : this(size.Width, size.Height, defaultValue) { }

        public Grid2(int width, int height, T defaultValue)
        {
            DefaultValue = defaultValue;
            Initialize(width, height);
        }

        /// <summary>
        /// The value of newly created cells.
        /// </summary>
        public T DefaultValue { get; set; }

        /// <summary>
        /// The items, indexed by [x, y].
        /// </summary>
        public T[,] Items { get; private set; }

        public int Width { get { return Items.GetLength(0); } }

        public int Height { get { return Items.GetLength(1); } }

        public Size Size { get { return new Size(Width, Height); } }

        /// <summary>
        /// Reading outside the grid gives the default value, so an empty grid reads as empty cells.
        /// </summary>
        public T this[int x, int y]
        {
            get { return IsValidIndex(new Point(x, y)) ? Items[x, y] : DefaultValue; }
            set { Items[x, y] = value; }
        }

        public T this[Point index]
        {
            get { return this[index.X, index.Y]; }
            set { Items[index.X, index.Y] = value; }
        }

        /// <summary>
        /// Replaces the items by a grid of the given size, every cell holding the default value.
        /// </summary>
        public void Initialize(int width, int height)
        {
            Items = new T[width, height];
            Items.SetAllValues(DefaultValue);
        }

        /// <summary>
        /// Changes the size of the grid, keeping the items inside both sizes; new cells hold the default value.
        /// </summary>
        public void Resize(int width, int height)
        {
            var items = Items;
            Initialize(width, height);

            int copyWidth = Math.Min(width, items.GetLength(0));
            int copyHeight = Math.Min(height, items.GetLength(1));

            for (int x = 0; x < copyWidth; x++)
                for (int y = 0; y < copyHeight; y++)
                    Items[x, y] = items[x, y];
        }

        public bool IsValidIndex(Point index)
        {
            return index.X >= 0 && index.Y >= 0 && index.X < Width && index.Y < Height;
        }

        public bool TryGetItem(Point index, out T item)
        {
            if (IsValidIndex(index))
            {
                item = this[index];
                return true;
            }

            item = DefaultValue;
            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var index in Items.EnumerateIndices())
            {
                yield return Items[index.X, index.Y];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
