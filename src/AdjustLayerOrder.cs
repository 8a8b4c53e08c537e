using UnityEngine;

public class AdjustLayerOrder : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	// Called every physics step
	void FixedUpdate () {

		if(GameObject.Find("/Player")!=null) {
			// An object more than half a unit below the player's y gets the higher order; anything
			// else gets the lower one.
			if(this.transform.position.y <  GameObject.Find ("/Player").transform.position.y-.5f) {
				// Under
				this.GetComponent<SpriteRenderer>().sortingOrder = 5;

			} else {
				// Over
				this.GetComponent<SpriteRenderer>().sortingOrder = 3;
			}
		}

	}
}
