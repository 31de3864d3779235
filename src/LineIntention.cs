/*
 * Holds one line's planned attachment from a mount point on the origin object and picks the best
 * scene mount point for it. calculatePossibleMountPoint scores each mount point within range by
 * direction and distance and keeps the highest. It then reports to the LineManager: outOfRange for
 * a previously chosen point that was replaced, then inRange or outOfRange for the new result.
 */
using UnityEngine;

public class LineIntention {
    public string guid;
    public int idx;
    public float direction;
    public MountPointInfo mountPointInfo;
    public UILine uiLine;
    public bool isDesiredMountPointInRange;
    public float distanceToMountPoint;
    public MountPoint desiredMountPoint;
    public float rating;
    MountPoint _oldMountPoint;




    public string GetIndexAsString()
    {
        return idx.ToString();
    }

    public void calculatePossibleMountPoint(Transform origin, LineManager linemanager) {
        const float MinDirectionMatch = 0.2f;

        rating = 0;
        // Reset before scoring; because rating starts at 0, a candidate must score above zero to
        // be chosen.
        distanceToMountPoint = 99999;
        _oldMountPoint = desiredMountPoint;
        desiredMountPoint = null;

        Vector3 pos = origin.TransformPoint( mountPointInfo.mountPoint.GetPositionScaled());
        // direction is subtracted from the origin's heading to give the line's world direction on
        // the horizontal plane.
        float directionWithOrigin = origin.eulerAngles.y - direction;
        Vector3 lineDirection = new Vector3(Mathf.Sin(Mathf.Deg2Rad * directionWithOrigin),0,Mathf.Cos(Mathf.Deg2Rad * directionWithOrigin) );

        foreach (MountPoint m in GameScene.instance.mountPoints) {
            float score = 1;
            Vector3 tvec;
            float tdist;
            float directionMatch;

            tvec = m.GetPositionScaled() - pos;
            tdist = tvec.magnitude;

            if (tdist >= linemanager.MaxDistanceBetweenMountPoints) {
                continue;
            }
            // Sum of two unit vectors: 2 when the candidate lies exactly along the line, 0 when it
            // is opposite, and about 1.41 at right angles.
            directionMatch = (tvec.normalized + lineDirection.normalized).magnitude;

            if (directionMatch < MinDirectionMatch) {
                score = 0;
            }
            // Only candidates with directionMatch above 1, in the line's forward half, can beat 0;
            // for example, 1.8 at distance 16 scores 0.8/14, about 0.057.
            score *= directionMatch - 1;
            score *= 1.0f / (10 + Mathf.Sqrt(tdist));
                
            if (score > rating) {
                desiredMountPoint = m;
                distanceToMountPoint = tdist;
                rating = score;
            }
        }

        // desiredMountPoint is briefly set back to the old point so listeners receive outOfRange
        // for the point being left, then the new choice is restored.
        if( _oldMountPoint != null && desiredMountPoint != _oldMountPoint) {
            MountPoint savedMountPoint = desiredMountPoint;
            this.isDesiredMountPointInRange = false;
            this.desiredMountPoint = this._oldMountPoint;
            linemanager.fireNotification(LineManager.LineMessage.outOfRange, this);
            this.desiredMountPoint = savedMountPoint;
        }


        if (desiredMountPoint != null) {
            // Candidates were already limited to below MaxDistanceBetweenMountPoints, so a chosen
            // point reaches the inRange branch.
            if (distanceToMountPoint < linemanager.MaxDistanceBetweenMountPoints) {
                this.isDesiredMountPointInRange = true;
                linemanager.fireNotification(LineManager.LineMessage.inRange, this);
            }
            else {
                this.isDesiredMountPointInRange = false;
                linemanager.fireNotification(LineManager.LineMessage.outOfRange, this);
            }
        }
        else {
            linemanager.fireNotification(LineManager.LineMessage.outOfRange, this);
        }
        _oldMountPoint = desiredMountPoint;
    }

    public bool isUsable() {
        return (desiredMountPoint != null && mountPointInfo != null);
    }
}
