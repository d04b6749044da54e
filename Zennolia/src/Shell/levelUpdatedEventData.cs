/*
 * Event payload carrying a level value and a tier value.
 */
namespace Shell {
	public class levelUpdatedEventData
    {
        public long level;
        public long tier;
	}

}
