/*
 * Stores a three-dimensional block of values in one flat array, with the slice index outermost,
 * then the column (Dims[1]), then the row (Dims[2]). The getters and setters read or write single
 * values, traces across all slices at one column and row, or whole slices, and some accept a
 * caller's buffer that is reused when its size already fits. Get(Frame) cuts a sub-block out by a
 * region and carries over part of the meta data. The constructors differ in ownership: most copy
 * the dimensions, data and meta, while the ref overload adopts the caller's array and meta object.
 */
using System;
using System.Linq;
namespace Branelor.DataStream
{
    public class DataBlock<T>
    {
        private T[] data;
        private int[] dims;
        private DataBlockMeta meta;

        public int[] Dims
        {
            get => dims;

            protected set => dims = value;
        }
        public T[] Data
        {
            get => data;

            protected set => data = value;
        }
        public DataBlockMeta Meta
        {
            get => meta;

            set => meta = value;
        }

        /// <summary>
        /// Gives an empty block with dims {0,0,0} and no data; this is the state IsEmpty detects.
        /// </summary>
        public DataBlock()
        {
            Meta = new DataBlockMeta();
            Dims = new int[3];
            Data = new T[0];
        }
        public DataBlock(int[] dims, DataBlockMeta meta)
        {
            // The meta is deep-copied, so the block does not share the region or tables with the
            // caller's object.
            Meta = new DataBlockMeta(meta);
            if (dims.Length != 3 || dims[0] <= 0 || dims[1] <= 0 || dims[2] <= 0)
            {
                throw new ArgumentException("DataBlock is not a cube of size > 0");
            }
            Dims = new int[dims.Length];
            dims.CopyTo(Dims, 0);
            // One element per slice, column and row, for example dims {4,3,5} give 60 elements.
            Data = new T[Dims[0] * Dims[1] * Dims[2]];
        }

        public DataBlock(T[] inData, int[] dims, DataBlockMeta meta) : this(dims, meta)
        {
            if (inData.Length != Data.Length)
            {
                throw new ArgumentException("DataBlock: size mismatch between dims and inData");
            }
            inData.CopyTo(Data, 0);
        }

        public DataBlock(ref T[] inData, int[] dims, DataBlockMeta meta)
        {
            // Unlike the other constructors, this one shares the given meta object and, further
            // down, adopts inData itself as Data, so the caller and the block see the same values.
            Meta = meta;
            if (dims.Length != 3 || dims[0] <= 0 || dims[1] <= 0 || dims[2] <= 0)
            {
                throw new ArgumentException("DataBlock is not a cube of size > 0");
            }
            if (dims[0] * dims[1] * dims[2] != inData.Length)
            {
                throw new ArgumentException("DataBlock: size mismatch between dims and inData");
            }
            Dims = new int[dims.Length];
            dims.CopyTo(Dims, 0);
            Data = inData;
        }

        public DataBlock(DataBlock<T> sourceBlock) : this(sourceBlock.Dims, sourceBlock.Meta)
        {
            sourceBlock.Data.CopyTo(Data, 0);
        }

        public T Get(int index, int col, int row)
        {
            // Flat offset of a single value; with dims {4,3,5}, index 2, column 1 and row 3 give
            // 5*(3*2+1)+3 = 38.
            return Data[(Dims[2] * ((Dims[1] * index) + col)) + row];
        }

        public T[] Get(int col, int row)
        {
            T[] trace = new T[Dims[0]];

            // A trace starts at this offset in slice 0 and advances one whole slice
            // (Dims[1]*Dims[2] elements) per step.
            int indexCEN = row + (Dims[2] * col);
            int nbInSlice = Dims[1] * Dims[2];

            for (int index = 0; index < Dims[0]; index++)
                trace[index] = Data[indexCEN + (index * nbInSlice)];

            return trace;
        }

        public void Get(int col, int row, ref T[] trace)
        {
            int traceLength = trace.Length;
            int blockLength = Dims[0];

            // The caller's buffer is kept when its length already matches Dims[0], and replaced
            // otherwise, so a reused buffer avoids an allocation per call.
            if(traceLength != blockLength)
                trace = new T[Dims[0]];

            int indexCEN = row + (Dims[2] * col);
            int nbInSlice = Dims[1] * Dims[2];

            for (int index = 0; index < Dims[0]; index++)
                trace[index] = Data[indexCEN + (index * nbInSlice)];
        }

        public T[] Get(int index)
        {
            T[] frame = new T[Dims[1] * Dims[2]];
            // A slice is one contiguous run of Dims[1]*Dims[2] elements starting at index times
            // that size.
            System.Array.Copy(Data, index * Dims[1] * Dims[2], frame, 0, frame.Length);
            return frame;
        }

        public void Get(int index, ref T[] frame)
        {
            int frameLength = frame.Length;
            int blockLength = Dims[1] * Dims[2];
            if(frameLength != blockLength)
                frame = new T[Dims[1] * Dims[2]];

            System.Array.Copy(Data, index * Dims[1] * Dims[2], frame, 0, frame.Length);
        }

        public T[,] Get2D(int index)
        {
            T[,] frame2D = new T[Dims[1], Dims[2]];

            // The first dimension of the 2D result follows Dims[1] and the second follows Dims[2],
            // so frame2D[a, b] holds the value at column a and row b.
            for (int row = 0; row < Dims[1]; row++)
            {
                for (int col = 0; col < Dims[2]; col++)
                {
                    frame2D[row, col] = Get(index, row, col);
                }
            }

            return frame2D;
        }

        public void Get2D(int index, ref T[,] frame)
        {
            int frameHeight = frame.GetLength(0);
            int blockHeight = Dims[1];
            
            int frameWidth = frame.GetLength(1);
            int blockWidth = Dims[2];

            if (frameHeight != blockHeight || frameWidth != blockWidth)
                frame = new T[Dims[1], Dims[2]];

            for (int row = 0; row < Dims[1]; row++)
            {
                for (int col = 0; col < Dims[2]; col++)
                {
                    frame[row, col] = Get(index, row, col);
                }
            }
        }

        public DataBlock<T> Get(Frame frame)
        {
            // The result keeps all slices and takes its second and third sizes from the frame's
            // width and height; its meta copies only the tick and range, so the sensor and
            // conversion tables stay at their 1x1 defaults.
            int[] dims = new int[] { Dims[0], frame.Width, frame.Height };
            DataBlockMeta meta = new DataBlockMeta();
            meta.From = Meta.From;
            meta.To = Meta.To;
            meta.Tick = Meta.Tick;
            meta.Region = frame;

            DataBlock<T> ret = new DataBlock<T>(dims, meta);

            for (int row = frame.Left; row <= frame.Right; row++)
            {
                for (int col = frame.Top; col <= frame.Bottom; col++)
                {
                    // Frame coordinates are taken as one-based here: Left..Right pick the source
                    // column and Top..Bottom the source row, each shifted down by one, and land at
                    // zero-based positions in the result.
                    ret.Set(row - frame.Left, col - frame.Top, Get(row - 1, col - 1));
                }
            }

            return ret;
        }

        public void Set<R>(int index, R[] frame)
        {
            // The element count comes from the input, not the slice size, and Array.Copy converts
            // R values to T where it can.
            Array.Copy(frame, 0, Data, index * Dims[1] * Dims[2], frame.Length);
        }

        public void Set(int index, int col, int row, T value)
        {
            Data[(Dims[2] * ((Dims[1] * index) + col)) + row] = value;
        }

        public void Set(int col, int row, T[] trace)
        {
            int blockLength = Dims[0];
            int traceLength = trace.Length;
            // A trace must have exactly one value per slice.
            if (blockLength != traceLength)
            {
                throw new ArgumentException("DataBlock: trace size mismatch with number of slices");
            }
            int indexCEN = row + (Dims[2] * col);
            int nbInSlice = Dims[1] * Dims[2];

            for (int index = 0; index < Dims[0]; index++)
                Data[indexCEN + (index * nbInSlice)] = trace[index];
        }

        public void Resize(int[] dims)
        {
            // Data is reallocated, and its old contents dropped, only when at least one size
            // differs; the passed dims array is stored as is.
            if (Dims[0] != dims[0] || Dims[1] != dims[1] || Dims[2] != dims[2])
            {
                Data = new T[dims[0] * dims[1] * dims[2]];

                Dims = dims;
            }
        }

        public bool IsEmpty()
        {
            return Dims.Sum() == 0;
        }
    }
}
