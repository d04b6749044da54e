using UnityEngine;
using System.Collections.Generic;
using System.Linq;


namespace DungeonGenerator {
    #region //////////////////// DUNGEON GRAPH CLASS ////////////////////

    /// <summary>
    /// Class representing a network of dynamically generated duneon rooms. This can be very useful
    /// for creating a level that feels 'full' of many rooms, or alternately, for generating many many
    /// random dungeon rooms that you might want to cycle through.
    /// </summary>
    public class DungeonGraph {
        #region //////////// PUBLIC STATIC HELPERS ////////////

        /// <summary>
        /// Selects a room template from the RoomTemplateLibrary that matches the exit direction, size and zone tag requirements.
        /// </summary>
        /// <returns>The select random room template.</returns>
        /// <param name="cell">The level cell whose zone tags the template must match.</param>
        /// <param name="exitCriteria">Exit criteria.</param>
        /// <param name="theme">The theme whose room size the template must match.</param>
        /// <param name="rng">The random number generator used for the selection.</param>
        /// <param name="usedTemplates">The memory of room templates we've already used. This is used to enforce some variation
        /// among the dynamically created random rooms.</param>
        public static RoomTemplate SelectRandomRoomTemplate(LevelCell cell, RoomTemplate.Direction exitCriteria, DungeonTheme theme, RNG rng, HashSet<RoomTemplate> usedTemplates = null) {
            string[] zoneTags = cell.zone.tags;

            // A template qualifies only if it is playable, square at exactly theme.roomSize, has
            // exits congruent with exitCriteria and, when the zone has tags, shares at least one
            // tag with it.
            List<RoomTemplate> matchedTemplates = RoomTemplateLibrary.templates.Values
                .Where((t) => {
                    if (!t.isPlayable) { return false; }

                    bool isMatch = t.width == theme.roomSize && t.height == theme.roomSize;
                    if (!isMatch) { return false; }

                    if (!RoomTemplate.AreExitsCongruent(t.exits, exitCriteria)) { return false; }

                    // A zone with null tags accepts any template. A zone with an empty tags array
                    // accepts none, because the loop never returns true.
                    if (zoneTags != null) {
                        for (int i = 0; i < zoneTags.Length; ++i) {
                            if (t.tags.Contains(zoneTags[i])) {
                                return true;
                            }
                        }
                        return false;
                    }

                    return true;
                })
                .ToList();

            // Stays null when no template passes the filter, and that null is what the caller gets
            // back.
            RoomTemplate result = null;

            if (matchedTemplates.Count > 0) {
                // Shuffling first makes the first unused template in the list a random pick among
                // the unused ones.
                ShuffleClass.Shuffle(matchedTemplates, rng);

                // Select first template that we haven't used yet.
                for (int i = 0; i < matchedTemplates.Count; ++i) {
                    if (usedTemplates == null || !usedTemplates.Contains(matchedTemplates[i])) {
                        result = matchedTemplates[i];
                        break;
                    }
                }

                // If we couldn't select one we haven't used, we've exhausted the options. Choose a random room and move on.
                if (result == null) {
                    // Every match has been used already, so repeats are allowed from here on,
                    // picked at random.
                    result = matchedTemplates[rng.Range(0, matchedTemplates.Count)];
                }
            }

            // Remembering the pick makes later calls with the same set prefer other templates.
            if (usedTemplates != null && !usedTemplates.Contains(result)) {
                usedTemplates.Add(result);
            }

            return result;
        }

        #endregion
    }

    #endregion
}
