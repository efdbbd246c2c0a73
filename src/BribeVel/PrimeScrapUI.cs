/*
 * Displays the prime scrap count of the player whose body the camera follows, and adds a MoneyText
 * element to this panel only after a count above zero appears. Start and Update both resolve the
 * camera's target body to its network user ID. Update then reads that ID's count from
 * PrimeScrapManager every frame.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BribeVel
{
    public class PrimeScrapUI : MonoBehaviour
    {
        public CameraRigController cameraRigController;

        public CharacterBody targetbody;

        public MoneyText target;

        public ulong id;

        public int money;

        private void Start()
        {
            // Runs the same check as Update so the ID is known before the first frame;
            // LookUpBodyNetworkUser is called a second time to read the ID.
            if (cameraRigController && cameraRigController.targetBody && cameraRigController.targetBody != targetbody && Util.LookUpBodyNetworkUser(cameraRigController.targetBody))
            {
                this.targetbody = cameraRigController.targetBody;
                id = Util.LookUpBodyNetworkUser(cameraRigController.targetBody).id.value;
                PlasmaLog.Log("PrimeScrapUI.Update: found NetworkIdentity with ID " + id.ToString());
            }
        }

        private void Update()
        {

            if (cameraRigController && cameraRigController.targetBody && cameraRigController.targetBody != this.targetbody && Util.LookUpBodyNetworkUser(cameraRigController.targetBody))
            {
                this.targetbody = cameraRigController.targetBody;
                id = Util.LookUpBodyNetworkUser(cameraRigController.targetBody).id.value;
                PlasmaLog.Log("PrimeScrapUI.Update: found NetworkIdentity with ID " + id.ToString());
            }
            // Assumes PrimeScrapManager.instance is already set whenever this Update runs.
            if (PrimeScrapManager.instance.hasDiscovered)
            {
                if (target && PrimeScrapManager.instance)
                {
                    // On the server, a read for an ID not yet in the list also adds it and
                    // broadcasts 0.
                    money = PrimeScrapManager.instance.GetIDCoinCount(id);
                    target.targetValue = money;
                }
            }
            else if (PrimeScrapManager.instance.GetIDCoinCount(id) > 0)
            {
                // The flag lives on the shared manager, so once it is set, any other PrimeScrapUI
                // whose target is still unset skips both branches and never creates its own
                // element.
                PrimeScrapManager.instance.hasDiscovered = true;
                GameObject anotherBank = GameObject.Instantiate(VF2ContentPackProvider.uiPrimeScrap, this.transform);
                // After the MoneyText is fetched, only the panel height is multiplied by 1.5, so
                // 40 becomes 60 while the width stays the same.
                target = anotherBank.GetComponent<MoneyText>();
                (this.transform as RectTransform).sizeDelta = new Vector2((this.transform as RectTransform).sizeDelta.x, (this.transform as RectTransform).sizeDelta.y * 1.5f);
            }
        }
    }
}
