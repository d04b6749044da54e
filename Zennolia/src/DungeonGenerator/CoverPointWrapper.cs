using UnityEngine;

namespace Digit {
    /// <summary>
    /// A cover point a spawned squad is sent to.
    /// </summary>
    public class CoverPointWrapper {
        public GameObject coverPoint;
    }
}
