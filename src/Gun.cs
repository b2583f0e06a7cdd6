/*
 * Fires bullets from a spawn point on a fixed-step timer while shooting is set, and spins an
 * optional barrel that winds down once firing stops.
 */
using UnityEngine;

public class Gun : MonoBehaviour {

	public Transform player;
	public GameObject bullet;
	public Transform bullet_spawn ;
	public ParticleSystem fire_fx;
	public  bool shooting;
	public float fire_dalay;
	public float timer;
	public Transform roll_barrel;
	public float roll_speed;

	void Start () {
	

	}

	void Shot(){
		fire_fx.Emit(1);
        
            // Each bullet is a new instance that destroys itself after two seconds, has its damage
            // halved and gets a forward impulse of 200.
            GameObject firedBullet  = Instantiate(bullet, bullet_spawn.position, bullet_spawn.rotation);
            Destroy(firedBullet, 2f);
            firedBullet.GetComponent<Bullet>().damage = firedBullet.GetComponent<Bullet>().damage/2;
            firedBullet.GetComponent<Rigidbody> ().AddForce (firedBullet.transform.forward * 200,ForceMode.Impulse);
		
	
	}

	void FixedUpdate () {
		bool ai =player.GetComponent<Car>().AI;
		if (shooting) {
			roll_speed = 15;
			if (timer < fire_dalay) {
				timer += 0.02f;
			}
			
			else if (timer >= fire_dalay) {
				Shot ();
				timer = 0;
			}
		} else {
			if (roll_speed > 0) {
				roll_speed -= 0.1f;
			}
			// The timer keeps charging while idle, so the first shot fires on the first step after
			// shooting turns on.
			if (timer < fire_dalay) {
				timer += 0.02f;
			}
	    }

		if (roll_barrel && roll_speed > 0) {
			roll_barrel.Rotate (0, 0, roll_speed);
		}
	}
}
