namespace Game.Shared
{
    /// <summary>
    /// Binary buffer that ServerTime and RNG write their state to and read it back from, value by
    /// value in the same order.
    /// </summary>
    public interface IByteBuf
    {
        int readInt();

        void writeInt(int value);

        long readLong();

        void writeLong(long value);
    }
}
