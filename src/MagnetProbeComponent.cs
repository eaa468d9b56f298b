/*
 * A probe places no dipoles; it only reports the total field, including Earth's, at one position.
 * Creating it through the engine registers it for notification, and every magnet's Change triggers
 * UpdateMagnetField. The event fires only when the field has moved noticeably since the last
 * report. The probe's own Change moves the position and checks at once.
 */
using LitJson;
using System;
using UnityEngine;
namespace VLMagneticEngine
{
    public class MagnetProbeComponent : BaseMagnetComponent
    {
        public event Action<string, Vector3> OnMagnetChangedEvent;

        private Vector3 position;
        /// <summary>
        /// Starts at zero, so a first reading of exactly zero raises no event.
        /// </summary>
        private Vector3 prev_field = Vector3.zero;
        public MagnetProbeComponent()
        {
            type = MagnetComponentType.MagnetProbe;
        }
        internal void UpdateMagnetField()
        {
            Vector3 field= MagneticEngine.Instance.GetMagneticField(position, true);
            // The squared difference is compared with 1e-10, so the field must change by more than
            // 1e-5 in length before it is reported.
            if ((field- prev_field).sqrMagnitude>0.0000000001f)
            {
                prev_field = field;
                OnMagnetChangedEvent?.Invoke(Id, field);
            }
        }

        public override void Change(string jsonData)
        {
            try
            {
                ProbeData data= JsonMapper.ToObject<ProbeData>(jsonData);
                if (data != null)
                {
                    position.x = (float)data.x;
                    position.y = (float)data.y;
                    position.z = (float)data.z;
                    UpdateMagnetField();
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[MagnetProbeComponent Change convert jsonData to ProbeData ERROR , trace = {0}]", e.StackTrace);
            }
        }

        internal override void OnCreate(string id)
        {
            base.OnCreate(id);
            // Registering here makes NotifyMagnetFieldChange reach this probe as soon as the
            // engine creates it.
            MagneticEngine.Instance.AddProbeComponent(this);
        }
        internal override void OnDestroy()
        {
            base.OnDestroy();
            MagneticEngine.Instance.RemoveProbeComponent(this);
        }

        private class ProbeData
        {
            public double x;
            public double y;
            public double z;
        }
    }
}
