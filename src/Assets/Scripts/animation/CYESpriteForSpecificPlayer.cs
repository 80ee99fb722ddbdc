/*
 * Shows one of three assigned sprites on this object's own SpriteRenderer, chosen by the player
 * value passed to SetPlayer. The renderer is looked up in Awake, and looked up again on a
 * SetPlayer call if it is still missing.
 */
using UnityEngine;

public class CYESpriteForSpecificPlayer : MonoBehaviour
{
   SpriteRenderer MySpriteRenderer;
   CYE_PLAYER Player;
   public Sprite Player1Sprite;
   public Sprite Player2Sprite;
   public Sprite NeutralSprite;

   void Awake()
   {
      UpdateMySpriteRenderer();
   }

   void UpdateMySpriteRenderer()
   {
      SpriteRenderer tmp_sprite_renderer = GetComponent<SpriteRenderer>();

      if(!tmp_sprite_renderer)
      {
         // Inactive objects are included, but only a renderer on this same GameObject is accepted,
         // not one on a child.
         SpriteRenderer[] children = GetComponentsInChildren<SpriteRenderer>(true);

         foreach(SpriteRenderer child in children)
         {
            if(child && (child.gameObject == this.gameObject))
            {
               tmp_sprite_renderer = child;
               break;
            }
         }
      }

      if(tmp_sprite_renderer)
      {
         MySpriteRenderer = tmp_sprite_renderer;
      }
   }

   public void SetPlayer(CYE_PLAYER player)
   {
      // Calls with the current player are skipped, including a first call with the field's default
      // value.
      if(Player != player)
      {
         Player = player;

         if(!MySpriteRenderer)
         {
            UpdateMySpriteRenderer();
         }

         if(!MySpriteRenderer)
         {
            // Player is already stored, so a later call with the same player will not retry.
            return;
         }

         switch(Player)
         {
            case CYE_PLAYER.PLAYER1:
            {
               MySpriteRenderer.sprite = Player1Sprite;
               break;
            }
            case CYE_PLAYER.PLAYER2:
            {
               MySpriteRenderer.sprite = Player2Sprite;
               break;
            }
            case CYE_PLAYER.NEUTRAL:
            // NEUTRAL and NONE share one sprite; any other value leaves the sprite unchanged.
            case CYE_PLAYER.NONE:
            {
               MySpriteRenderer.sprite = NeutralSprite;
               break;
            }
         }
      }
   }
}
