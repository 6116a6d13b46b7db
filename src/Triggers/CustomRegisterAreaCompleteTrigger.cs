/*
 * On entry, optionally collects every strawberry-type follower the player carries and optionally
 * records the area as complete in the save data, then sets a session flag. With onlyOnce set, that
 * flag blocks later entries for the rest of the session.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using System.Collections.ObjectModel;

namespace Celeste.Mod.FollowerAddons.Triggers {
    [CustomEntity("FollowerAddons/CustomRegisterAreaCompleteTrigger")]
    public class CustomRegisterAreaCompleteTrigger : Trigger {

        private bool collectStrawberries;
        private bool registerInSave;
        private bool onlyOnce;
        private string _flag;

        public CustomRegisterAreaCompleteTrigger(EntityData data, Vector2 offset, EntityID ID) : base(data, offset) {
            collectStrawberries = data.Bool("collectStrawberries");
            registerInSave = data.Bool("registerInSave");
            onlyOnce = data.Bool("onlyOnce");
            // Built from the placed entity's ID, so each placed trigger gets its own flag, and two
            // copies in one room do not share it.
            _flag = $"fa_customregisterareacompletetrigger_{ID}";
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (!onlyOnce || !SceneAs<Level>().Session.GetFlag(_flag)) {
                // Uses the tracked player rather than the passed-in one. If none is found,
                // collection is skipped, but saving and the flag still happen.
                Player player2 = Scene.Tracker.GetEntity<Player>();
                if (player2 != null) {
                    if (collectStrawberries) {
                        FollowerAddonsModule.Session.StrawberriesOverrideCollect = true;
                        // Followers are copied into a list first, so collecting does not run
                        // inside the enumeration of the Leader's own followers list. The override
                        // flag is raised only around these OnCollect calls.
                        List<IStrawberry> strawberries = new List<IStrawberry>();
                        ReadOnlyCollection<System.Type> berryTypes = StrawberryRegistry.GetBerryTypes();
                        foreach (Follower follower in player2.Leader.Followers)
                        {
                            // A follower counts only if its type is a registered berry type and it
                            // implements IStrawberry.
                            if (berryTypes.Contains(follower.Entity.GetType()) &&
                                follower.Entity is IStrawberry)
                                strawberries.Add(follower.Entity as IStrawberry);
                        }
                        foreach (IStrawberry strawberry in strawberries)
                        {
                            strawberry.OnCollect();
                        }
                        FollowerAddonsModule.Session.StrawberriesOverrideCollect = false;
                    }
                }
                if (registerInSave) {
                    SaveData.Instance.RegisterCompletion(SceneAs<Level>().Session);
                }
                SceneAs<Level>().Session.SetFlag(_flag, true);
            }
        }
    }
}
