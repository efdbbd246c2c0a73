/*
 * Shows the Prime Scrap count of whichever player the camera follows, and adds the counter widget
 * only once that count first rises above zero. When the followed body changes, it looks up that
 * body's network user ID again. It then reads the count for that ID from the manager.
 */
using UnityEngine;
using RoR2;
using RoR2.UI;

namespace PriraTix
{
	public class PrimeScrapUI : MonoBehaviour
	{
		public CameraRigController cameraRigController;
		public CharacterBody targetbody;
		public MoneyText target;
		public ulong id;
		public int money;

		void Start()
		{
			if (cameraRigController && cameraRigController.targetBody && cameraRigController.targetBody != targetbody && Util.LookUpBodyNetworkUser(cameraRigController.targetBody))
			{
				targetbody = cameraRigController.targetBody;
				id = Util.LookUpBodyNetworkUser(cameraRigController.targetBody).id.value;
				PlasmaLog.Log("PrimeScrapUI.Update: found NetworkIdentity with ID " + id.ToString());
			}
		}
		void Update()
		{
			if (cameraRigController && cameraRigController.targetBody && cameraRigController.targetBody != targetbody && Util.LookUpBodyNetworkUser(cameraRigController.targetBody))
			{
				targetbody = cameraRigController.targetBody;
				id = Util.LookUpBodyNetworkUser(cameraRigController.targetBody).id.value;
				PlasmaLog.Log("PrimeScrapUI.Update: found NetworkIdentity with ID " + id.ToString());
			}
			
			if (PrimeScrapManager.instance.hasDiscovered)
			{
				if (target && PrimeScrapManager.instance)
				{
					money = PrimeScrapManager.instance.GetIDCoinCount(id);
					target.targetValue = money;
				}
			}
			else
			{
				// hasDiscovered lives on the shared manager, so the first UI to see a positive
				// count switches it for all of them. This UI then spawns the widget as a child and
				// makes its own rect 1.5 times taller, e.g. 40 to 60.
				if (PrimeScrapManager.instance.GetIDCoinCount(id) > 0)
				{
					PrimeScrapManager.instance.hasDiscovered = true;
					target = Instantiate(VF2ContentPackProvider.uiPrimeScrap, transform).GetComponent<MoneyText>();
					((RectTransform)transform).sizeDelta = new Vector2(((RectTransform)transform).sizeDelta.x, ((RectTransform)transform).sizeDelta.y * 1.5f);
				}
			}
		}
	}
}
