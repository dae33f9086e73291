/*
 * Sets the render queue on the material of an attached SkinnedMeshRenderer and/or SpriteRenderer
 * to renderQueueIndex once, in Awake, which runs in the editor as well as in play mode.
 */
using UnityEngine;

namespace Misc
{
	[ExecuteInEditMode]
	public class RenderQueueSetter : MonoBehaviour
	{
		
		#region Public Members
		
		// The name of the custom sorting layer.
		public string LayerName;
		
		
		// The sort order.
		public int Order;
				
		/// <summary>
		/// Render queue applied in Awake; 3000 is Unity's default Transparent queue.
		/// </summary>
		public int renderQueueIndex=3000;
	
		#endregion
		
		#region Private Members
		
		private SkinnedMeshRenderer _rend;
		
		#endregion
		
		#region Unity Hooks
		
		
		protected void Awake()
		{
			_rend=GetComponent<SkinnedMeshRenderer>();
			if(_rend!=null)
			{
				// In play mode material gives this renderer its own material instance, so objects
				// sharing the asset keep their queue; in the editor sharedMaterial changes the
				// asset itself.
				if(Application.isPlaying)
				{
					_rend.material.renderQueue=renderQueueIndex;
				}else{
					_rend.sharedMaterial.renderQueue=renderQueueIndex;
				}
			}
			SpriteRenderer spriteRenderer=GetComponent<SpriteRenderer>();
			if(spriteRenderer!=null)
			{
				if(Application.isPlaying)
				{
					spriteRenderer.material.renderQueue=renderQueueIndex;
				}else{
					spriteRenderer.sharedMaterial.renderQueue=renderQueueIndex;
				}
			}
		}
		
		
		public void Update(){ }
		
		public void OnValidate(){ }
		

		#endregion
	}
}
