/*
 * Subclass of HGTextMeshProUGUI that adds no members and inherits all of its behavior.
 */
using RoR2.UI;

public class HGTextMeshProUGUI2 : HGTextMeshProUGUI
{
}
