/*
 * A four-word integer generator whose whole state can be copied, saved to JSON or written to a
 * byte buffer, so a sequence can be resumed exactly where it left off. Every output method draws
 * from internalRand, which mixes the four words with adds, shifts and xors and returns the first
 * word with its sign bit cleared. createRNG derives a child generator from one draw of this one,
 * and create builds a fresh generator from a seed.
 */
using javax.json;
using System;

namespace Game.Shared
{
    public class RNG
    {
        private int[] state = new int[4];

        /// <summary>
        /// Copies all four words, so the copy yields the same upcoming values as the source without
        /// advancing the source.
        /// </summary>
        public RNG(RNG copy)
        {
            for (int a = 0; a < 4; a++)
            {
                this.state[a] = copy.state[a];
            }
        }

        public RNG()
        {
            this.state[0] = 1;
        }

        /// <summary>
        /// Reads the keys s1 to s4 that toJson writes, in the same word order.
        /// </summary>
        public RNG(JsonObject json)
        {
            this.state[0] = json.getInt("s1");
            this.state[1] = json.getInt("s2");
            this.state[2] = json.getInt("s3");
            this.state[3] = json.getInt("s4");
        }

        /// <summary>
        /// Reads four ints in the same order that write emits them.
        /// </summary>
        public RNG(IByteBuf buf)
        {
            for (int a = 0; a < this.state.Length; a++)
            {
                this.state[a] = buf.readInt();
            }
        }

        protected static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

        public int internalRand()
        {
            // Each word is updated from the word updated just before it, so the order of these
            // four lines defines the sequence. Int arithmetic wraps on overflow, and >> on int is
            // a sign-extending shift.
            state[3] += ~state[0];
            state[2] += (state[3] << 8) ^ (state[3] >> 24);
            state[1] += (state[2] << 16) ^ (state[2] >> 16);
            state[0] += (state[1] << 24) ^ (state[1] >> 8);

            // Masking the sign bit gives a result from 0 to Int32.MaxValue inclusive.
            return state[0] & 0x7FFFFFFF;
        }

        public int rand()
        {
            return internalRand();
        }

        /// <summary>
        /// The result is never negative because rand() is never negative; a range of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int rand(int range)
        {
            return rand() % range;
        }

        /// <summary>
        /// min is inclusive and max exclusive: min 3, max 7 gives 3 + rand() % 4, so 3 to 6.
        /// </summary>
        public int rand(int min, int max)
        {
            return min + rand(max - min);
        }

        public float randf()
        {
            // Dividing by Int32.MaxValue lets the result reach 1.0 when the draw is
            // Int32.MaxValue.
            return ((float)internalRand() / Int32.MaxValue);
        }

        public float randf(float range)
        {
            return range * randf();
        }

        public float randf(float min, float max)
        {
            return min + randf(max - min);
        }

        public double randd()
        {
            // Dividing by 2^31 keeps the result below 1.0; the uint cast keeps MaxValue + 1 from
            // overflowing int.
            return ((double)internalRand() / ((uint)Int32.MaxValue + 1));
        }

        public double randd(double range)
        {
            return range * randd();
        }

        public double randd(double min, double max)
        {
            return min + randd(max - min);
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder builder = JsonFactory.createObjectBuilder();

            builder.add("s1", this.state[0]);
            builder.add("s2", this.state[1]);
            builder.add("s3", this.state[2]);
            builder.add("s4", this.state[3]);

            return builder.build();
        }

        /// <summary>
        /// Consumes one draw from this generator, so the parent advances by one step.
        /// </summary>
        public RNG createRNG()
        {
            RNG rng = new RNG();
            rng.state[0] = rand();

            return rng;
        }

        public static int createSeed()
        {
            long systemTime = SystemTime.GetTimeInMs();
            // Keeps only the low 32 bits of the millisecond value.
            return (int)systemTime;
        }

        public static RNG create(int seed)
        {
            RNG rng = new RNG();
            rng.state[0] = 1;
            rng.state[1] = seed;

            return rng;
        }

        public void write(IByteBuf buf)
        {
            for (int a = 0; a < this.state.Length; a++)
            {
                buf.writeInt(this.state[a]);
            }
        }

        public override bool Equals(object obj)
        {
            RNG rng = obj as RNG;
            if (rng != null)
            {
                // All four words must match for two generators to count as equal. A non-RNG
                // argument falls through to the base comparison.
                return state[0] == rng.state[0] && state[1] == rng.state[1] && state[2] == rng.state[2] && state[3] == rng.state[3];
            }

            return base.Equals(obj);
        }
    }
}
