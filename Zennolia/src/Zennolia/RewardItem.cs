/*
 * Displays one reward as an icon, an amount and an optional localized name. Set assigns the amount
 * first, then chooses the icon and label from the item id. Currency ids map to fixed common icons,
 * and any other id is looked up in the game data templates, with a few special cases.
 */
using Shell;
using Zennolia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
    public class RewardItem : MonoBehaviour
    {
        [Header("UI Elements")]
        public TextMeshProUGUI amountLabel;
        public LocalizationController nameLabel;
        public Image icon;

        /// <summary>
        /// Backing value. Writing through amount also refreshes amountLabel when it is assigned,
        /// which lets callers add to an existing item and see the new total.
        /// </summary>
        protected int _amount;
        public int amount
        {
            get
            {
                return _amount;
            }

            set
            {
                _amount = value;
                if (amountLabel != null)
                {
                    amountLabel.text = _amount.ToString();
                }
            }
        }

        public virtual void Set(IResourceItem resourceItem)
        {
            amount = resourceItem.Amount;

            switch (resourceItem.Item)
            {
                // The plain, free and paid variants of each currency share one icon and one label.
                case "crashCoin":
                case "freeCrashCoin":
                case "paidCrashCoin":
                    icon.sprite = ZennoliaController.GetCommonIcon(CommonIcon.CrashCoin);
                    // nameLabel may be left unassigned, so every label write is guarded.
                    if (nameLabel != null)
                    {
                        nameLabel.keyCache = LocalizationKey.Label_CrashCoins;
                    }
                    break;
                case "salvage":
                case "freeSalvage":
                case "paidSalvage":
                    icon.sprite = ZennoliaController.GetCommonIcon(CommonIcon.Salvage);
                    if (nameLabel != null)
                    {
                        nameLabel.keyCache = LocalizationKey.Label_Salvage;
                    }
                    break;
                case "droidPart":
                    icon.sprite = ZennoliaController.GetCommonIcon(CommonIcon.DroidParts);

                    if (nameLabel != null)
                    {
                        nameLabel.keyCache = LocalizationKey.Label_DroidParts;
                    }
                    break;
                default:
                    // Every template kind is queried up front. When an id exists in several kinds,
                    // the first match in the chain below wins, in the order droid, upgrade, ship,
                    // consumable, crystal.
                    IGameDataService gameData = ServicesManager.gameDataService;
                    DroidTemplate droidTemplate = gameData.HasDroidTemplate(resourceItem.Item) ? gameData.GetDroidTemplate(resourceItem.Item) : null;
                    UpgradeTemplate upgradeTemplate = gameData.HasUpgradeTemplate(resourceItem.Item) ? gameData.GetUpgradeTemplate(resourceItem.Item) : null;
                    ShipTemplate shipTemplate = gameData.HasShipTemplate(resourceItem.Item) ? gameData.GetShipTemplate(resourceItem.Item) : null;
                    ConsumableTemplate consumableTemplate = gameData.HasConsumableTemplate(resourceItem.Item) ? gameData.GetConsumableTemplate(resourceItem.Item) : null;
                    CrystalTemplate crystalTemplate = gameData.HasCrystalTemplate(resourceItem.Item) ? gameData.GetCrystalTemplate(resourceItem.Item) : null;

                    if (droidTemplate != null)
                    {
                        icon.sprite = droidTemplate.Icon;
                        if (nameLabel != null)
                        {
                            nameLabel.keyCache = droidTemplate.Name;
                        }
                    }
                    else if (upgradeTemplate != null)
                    {
                        icon.sprite = upgradeTemplate.Icon;
                        if (nameLabel != null)
                        {
                            nameLabel.keyCache = upgradeTemplate.Name;
                        }
                    }
                    else if (shipTemplate != null)
                    {
                        // Ships have no direct sprite here; the first of their icon names is
                        // fetched from the remote asset service.
                        icon.sprite = ServicesManager.remoteAssetService.GetIcon(shipTemplate.IconNames[0]);
                        if (nameLabel != null)
                        {
                            nameLabel.keyCache = shipTemplate.Name;
                        }
                    }
                    else if (consumableTemplate != null)
                    {
                        icon.sprite = consumableTemplate.Icon;
                        if (nameLabel != null)
                        {
                            nameLabel.keyCache = consumableTemplate.Name;
                        }
                    
                    }
                    else if (crystalTemplate != null)
                    {
                        icon.sprite = crystalTemplate.Icon;
                        if (nameLabel != null)
                        {
                            // Crystals use a shared relic label rather than the template's name.
                            nameLabel.keyCache = LocalizationKey.Label_DecryptedRelic;
                        }
                    }
                    else if (resourceItem.Item == "crystal_dogfight")
                    {
                        // Reached only when no template matched this id; the icon comes from a
                        // fixed remote asset name.
                        icon.sprite = ServicesManager.remoteAssetService.GetIcon("droidrelic_dogfight");
                        if (nameLabel != null)
                        {
                            nameLabel.keyCache = LocalizationKey.Label_DecryptedRelic;
                        }
                    }
                    // An id that matches nothing leaves the icon and label as they were, so a
                    // reused item keeps its previous look while showing the new amount.
                    break;
            }
        }
    }
}
