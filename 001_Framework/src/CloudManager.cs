/*
 * Spawns a random number of cloud sprites under this object and drifts them to the right every
 * frame. Each cloud wraps back to the left once it has fully passed the camera's right edge.
 */
using System.Collections.Generic;
using Framework.Utils;
using Framework.View;
using UnityEngine;

public class CloudManager : MonoBehaviour
{
    public int minClouds = 3;
    public int maxClouds = 6;
    public Sprite[] cloudPrefabs;

    List<GameObject> _clouds;

    void Start()
    {
        _clouds = new List<GameObject>();
        int cloudCount = RandomHelper.RangeFullInt(minClouds, maxClouds);

        for (int i = 0; i < cloudCount; ++i)
        {
            int index = RandomHelper.Int(cloudPrefabs.Length);

            GameObject cloudGo = new GameObject();
            cloudGo.transform.SetParent(transform);

            var sr = cloudGo.AddComponent<SpriteRenderer>();
            sr.sprite = cloudPrefabs[index];
            sr.sortingLayerName = "Clouds";

            cloudGo.transform.localScale = new Vector3(RandomHelper.RangeFull(0.4f, 0.8f), RandomHelper.RangeFull(0.4f, 0.8f));
            // Clouds spawn anywhere across the view horizontally, and vertically between the
            // camera's top and this object's own height.
            cloudGo.transform.position = new Vector3(RandomHelper.RangeFull(CameraEx.Get.Left, CameraEx.Get.Right), RandomHelper.RangeFull(CameraEx.Get.Top, transform.position.y));

            _clouds.Add(cloudGo);
        }
    }

    // Update is called once per frame
    void Update()
    {
        foreach (var cloud in _clouds)
        {
            var pos = cloud.transform.position;
            // Speed follows horizontal scale, so bigger clouds move faster: a scale of 0.4 gives
            // 0.28 units per second and 0.8 gives 0.56.
            pos.x += cloud.transform.localScale.x * Time.deltaTime * 0.7f;

            var bounds = cloud.GetComponent<SpriteRenderer>().bounds;
            // Comparing bounds.min rather than the position waits until the whole sprite is off
            // screen.
            if (bounds.min.x > CameraEx.Get.Right)
            {
                // Uses the bounds from before this frame's move and places the cloud half its
                // world width to the left of the left edge.
                pos.x = CameraEx.Get.Left - bounds.size.x * 0.5f;
            }
            
            cloud.transform.position = pos;
        }
    }
}
