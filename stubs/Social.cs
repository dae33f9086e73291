// Stand-in for the social sharing plug-ins' FacebookManager and TwitterManager components: src only
// looks them up on the video share popup and calls nothing on them, so they are empty components.
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
}

public class TwitterManager : MonoBehaviour
{
}
