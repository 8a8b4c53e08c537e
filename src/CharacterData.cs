/*
 * Keeps the local character in sync with a game web service and mirrors the other players on the
 * current map. Other scripts raise the static save or loadPlayers flags, and FixedUpdate turns
 * each raised flag into one coroutine. GetPlayersData reads the players list as JSON, then moves
 * or spawns one root scene object per uid and fills its OtherPlayerSetup through SetupPlayer. It
 * also destroys any tracked object the reply no longer lists. SaveCharacterData sends every
 * Globals stat as query parameters and, on success, copies those stats into this component's
 * public fields.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;   // Para usar Dictionary

/// <summary>
/// Shape of one entry in the players reply. JsonUtility matches JSON keys to these field names
/// exactly, so renaming a field stops that key from being read.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public string uid;
    public string name;
    public float g_pos_x;
    public float g_pos_y;
    public string g_pos_dir;
    public int skin_head;
    public int skin_body;
    public int skin_hairstyle; 
    public int skin_weapon;
    public string race; 
}

/// <summary>
/// JsonUtility cannot parse a top-level JSON array, so the reply must be an object with a players
/// key.
/// </summary>
[System.Serializable]
public class PlayerDataList
{
    public List<PlayerData> players;
}

public class CharacterData : MonoBehaviour
{

    /// <summary>
    /// One-shot requests that any script can raise without a reference. The first CharacterData to
    /// run FixedUpdate consumes the flag and clears it.
    /// </summary>
    public static bool save;
    public static bool loadPlayers; // Flag para cargar datos de jugadores

    public string uid="";
    public string nickname="";
    public int exp=0; 
    public int level = 0; 
    public int kimas = 0; 
    public int skin_sex = 0;
    public int skin_head = 0;
    public int skin_hairstyle = 0;
    public int skin_body = 0;
    public int skin_weapon = 0;
    public string race="";
    public string classe="";
    public string g_map="";
    public float g_pos_x =0.0f;
    public float g_pos_y=0.0f;
    public string g_pos_dir="";
    public int currentHP = 0;
    public int maxHP = 0;
    public int currentMP = 0;
    public int maxMP = 0;

    public GameObject playerPrefab; // Prefab del jugador para instanciar nuevos jugadores
    
    /// <summary>
    /// Only players spawned by this component are tracked here, keyed by uid, and only these are
    /// pruned when a reply omits them.
    /// </summary>
    private Dictionary<string, GameObject> playerObjects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Each flag is cleared right after its coroutine starts, so one request yields one web call.
    /// Raising the flag again while a call is still in flight starts a second, overlapping call.
    /// </summary>
    public void FixedUpdate()
    {
        if (save)
        {
            StartCoroutine(SaveCharacterData());
            save = false;
        }

        if (loadPlayers)
        {
            StartCoroutine(GetPlayersData());
            loadPlayers = false;
        }
    }

IEnumerator GetPlayersData()
{
    // The query carries the uid, the map and a 1 or 0 derived from currentHP. For example, a
    // currentHP of -5 sends 0 and a currentHP of 12 sends 1.
    using (UnityWebRequest www = UnityWebRequest.Get("https://www.game-server.example/events/game/reborn/getPlayersData/?data=1&uid=" + Globals.uid + "&g_map=" + Globals.g_map+ "&currentHP=" + (Globals.currentHP <= 0 ? 0 : 1)))
    {
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            // Parsear JSON y verificar si se actualizaron datos
            PlayerDataList playerDataList = JsonUtility.FromJson<PlayerDataList>(www.downloadHandler.text);

            // IDs de jugadores actuales en esta consulta
            HashSet<string> currentPlayers = new HashSet<string>();



            // Instanciar o actualizar jugadores
            foreach (var playerData in playerDataList.players)
            {
                string playerUid = playerData.uid;
                string nickname = playerData.name;
                float x = playerData.g_pos_x;
                float y = playerData.g_pos_y;
                string dir = playerData.g_pos_dir;
                int skin_head = playerData.skin_head;
                int skin_body = playerData.skin_body;
                int skin_hairstyle = playerData.skin_hairstyle;
                int skin_weapon = playerData.skin_weapon;
                string race = playerData.race;

                // Verificar si el jugador ya existe
                GameObject existingPlayer = GameObject.Find("/" + playerUid);
                // A leading slash makes GameObject.Find match root-level objects only. That is why
                // new players are spawned unparented and renamed to their uid, so the next poll
                // finds them.
                if (existingPlayer != null)
                {
                    // Si ya existe, actualizar su posición

                    StartCoroutine(AnimateToPosition(existingPlayer, new Vector3(x, y, 0)));
                    // Each poll starts a fresh AnimateToPosition on the existing object and then
                    // overwrites its OtherPlayerSetup fields with the reply's values.
                    SetupPlayer(existingPlayer, playerUid, nickname, x, y, dir, skin_head, skin_body, skin_hairstyle, skin_weapon, race);
                    
                }
                else
                {
                    // Si no existe, instanciar un nuevo jugador
                    GameObject newPlayer = Instantiate(playerPrefab, new Vector3(x, y, 0), Quaternion.identity);
                    newPlayer.name = playerUid; // Renombrar el objeto para identificarlo por su uid
                    // Verificar si el prefab tiene el script OtherPlayerSetup
                    if (newPlayer.GetComponent<OtherPlayerSetup>() != null)
                    {
                        SetupPlayer(newPlayer, playerUid, nickname, x, y, dir, skin_head, skin_body, skin_hairstyle, skin_weapon, race);
                    }
                    
                    // Assignment rather than Add, so a uid repeated in one reply overwrites the
                    // entry instead of throwing.
                    playerObjects[playerUid] = newPlayer; // Guardar la referencia en el diccionario
                }

                currentPlayers.Add(playerUid);
            }

            // Eliminar jugadores que ya no están en la consulta
            List<string> uidsToRemove = new List<string>();
            // Removals are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (var kvp in playerObjects)
            {
                if (!currentPlayers.Contains(kvp.Key))
                {
                    Destroy(kvp.Value);
                    uidsToRemove.Add(kvp.Key);
                }
            }

            // Remover jugadores eliminados del diccionario
            foreach (var uid in uidsToRemove)
            {
                playerObjects.Remove(uid);
            }
        }
    }
}


    /// <summary>
    /// Copies the reply's identity, appearance and position into the object's OtherPlayerSetup. The
    /// transform itself is placed by Instantiate or AnimateToPosition, not here.
    /// </summary>
    private void SetupPlayer(GameObject playerObject, string playerUid, string nickname, float x, float y, string dir,int skin_head,int skin_body,int skin_hairstyle,int skin_weapon, string race)
    {
        // Setear la posición y nombre del jugador
        OtherPlayerSetup otherPlayerSetup = playerObject.GetComponent<OtherPlayerSetup>();
        if (otherPlayerSetup != null)
        {
            otherPlayerSetup.uid = playerUid;
            otherPlayerSetup.nickname = nickname;
            otherPlayerSetup.g_pos_x = x;
            otherPlayerSetup.g_pos_y = y;
            otherPlayerSetup.g_pos_dir = dir;
            otherPlayerSetup.skin_head = skin_head;
            otherPlayerSetup.skin_body = skin_body;
            otherPlayerSetup.skin_hairstyle = skin_hairstyle;
            otherPlayerSetup.skin_weapon = skin_weapon;
            otherPlayerSetup.race = race;

        }
    }

private IEnumerator AnimateToPosition(GameObject obj, Vector3 targetPosition)
{
    if (obj == null)
    {

        yield break;
    }

    Vector3 startPosition = obj.transform.position;
    // The move takes one fixed step per tenth of a unit. A 1.5 unit move rounds to 15 steps, while
    // a move under 0.05 rounds to 0, which skips the loop and leaves only the final snap.
    float distance = Vector3.Distance(startPosition, targetPosition);

    // Calcular el número de frames necesarios
    int totalFrames = Mathf.RoundToInt(distance * 10);

    // Obtener el componente OtherPlayerSetup
    OtherPlayerSetup setup = obj.GetComponent<OtherPlayerSetup>();

    // Determinar la dirección del movimiento
    Vector3 movementDirection = (targetPosition - startPosition).normalized;

    // Actualizar verticalInput y horizontalInput
    setup.verticalInput = movementDirection.y > 0 ? 1 : (movementDirection.y < 0 ? -1 : 0);  // Arriba o abajo
    // Each input is the sign of its axis, so a diagonal move sets both. For example, a direction
    // of (0.6, -0.8) gives horizontal 1 and vertical -1.
    setup.horizontalInput = movementDirection.x > 0 ? 1 : (movementDirection.x < 0 ? -1 : 0); // Derecha o izquierda


    // Animar suavemente hasta la posición actual
    for (int i = 0; i < totalFrames; i++)
    {
        if (obj != null)
        {
            // t runs 0, 1/n, up to (n-1)/n, so the last step stops short of the target and the
            // snap below finishes the move. The null check lets the loop run out quietly if the
            // object is destroyed mid-move.
            obj.transform.position = Vector3.Lerp(startPosition, targetPosition, (float)i / totalFrames);
            yield return new WaitForFixedUpdate();
        }

    }

    if (obj != null)
    {
        obj.transform.position = targetPosition;
    }

    if (obj == null)
    {
        yield break;
    }

    // Detectar que el personaje dejó de moverse y resetear valores
    Vector3 lastPosition = obj.transform.position;
    // The 0.15 s wait lets a newer AnimateToPosition, started by the next poll, move the object
    // first. The inputs are reset only if the object stayed put, so the walk keeps playing across
    // back-to-back moves.
    yield return new WaitForSeconds(0.15f);

    if (obj != null && obj.transform.position == lastPosition)
    {


        setup.verticalInput = 0;
        setup.horizontalInput = 0;
    }
}



    /// <summary>
    /// Sends every Globals stat in one GET query, with floats passed through Functions.Num and
    /// everything else converted with ToString or concatenated directly.
    /// </summary>
    IEnumerator SaveCharacterData()
    {
        using (UnityWebRequest www = UnityWebRequest.Get("https://www.game-server.example/events/game/reborn/saveCharacterData/?data=1&uid="+Globals.uid+"&exp="+Globals.exp.ToString()+"&level="+Globals.level.ToString()+"&kimas="+Globals.kimas.ToString()+"&g_map="+Globals.g_map+"&g_pos_x="+Functions.Num(Globals.g_pos_x)+"&g_pos_y="+Functions.Num(Globals.g_pos_y)+"&g_pos_dir="+Globals.g_pos_dir+"&skin_sex="+Globals.skin_sex.ToString()+"&skin_head="+Globals.skin_head.ToString()+"&skin_hairstyle="+Globals.skin_hairstyle.ToString()+"&skin_body="+Globals.skin_body.ToString()+"&skin_weapon="+Globals.skin_weapon.ToString()+"&race="+Globals.race+"&classe="+Globals.classe+"&currentHP="+Globals.currentHP.ToString()+"&maxHP="+Globals.maxHP.ToString()+"&currentMP="+Globals.currentMP.ToString()+"&maxMP="+Globals.maxMP.ToString()))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else
            {
                // These fields are updated only on success, so after a failed save they still hold
                // the last saved values.
                uid = Globals.uid;
                nickname = Globals.nickname;
                exp = Globals.exp;   
                level = Globals.level; 
                kimas = Globals.kimas; 
                skin_sex = Globals.skin_sex;
                skin_head = Globals.skin_head;
                skin_hairstyle= Globals.skin_hairstyle;
                skin_body= Globals.skin_body;
                skin_weapon= Globals.skin_weapon;
                race=Globals.race;
                classe=Globals.classe;
                g_map=Globals.g_map;
                g_pos_x =Globals.g_pos_x;
                g_pos_y=Globals.g_pos_y;  
                g_pos_dir=Globals.g_pos_dir;
                currentHP = Globals.currentHP;
                maxHP = Globals.maxHP;
                currentMP = Globals.currentMP;
                maxMP = Globals.maxMP;    
            }
        }
    }
}
