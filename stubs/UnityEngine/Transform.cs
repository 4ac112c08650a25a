// Stand-in for UnityEngine.Transform: the hierarchy (parent, children, Find by path, sibling order) and
// local/world position, rotation and scale kept as plain values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == null)
				p = null;
			// Unity keeps the parent of a transform asked to be its own
			if (ReferenceEquals(p, this))
				return;
			if (ReferenceEquals(p, parentTransform))
			{
				if (p != null)
					SetAsLastSibling();
				return;
			}
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			Lifecycle.ChangeHierarchy(this, () =>
			{
				parentTransform?.children.Remove(this);
				parentTransform = p;
				p?.children.Add(this);
				if (p != null && p.gameObject.asset != gameObject.asset)
					foreach (GameObject go in gameObject.Walk(true))
					{
						go.asset = p.gameObject.asset;
						if (go.asset)
							PlayerLoop.Unregister(go);
						else
							PlayerLoop.Register(go);
					}
			});
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
		}

		// Under a placeholder, missing children up to the index are created blank (as Find creates missing parts).
		public Transform GetChild(int index)
		{
			while (index >= children.Count && gameObject.placeholder && !destroyed)
				GameObject.CreatePlaceholder("Child" + children.Count, this);
			return children[index];
		}
		public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null)
				return;
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		// Finds a descendant by path "a/b/c"; under a placeholder a missing part is created blank.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.name == part)
					{
						next = c;
						break;
					}
				if (next == null)
				{
					if (!t.gameObject.placeholder || t.destroyed)
						return null;
					next = GameObject.CreatePlaceholder(part, t).transform;
				}
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		// Swaps this Transform for another kind (a RectTransform) keeping place, values and children.
		internal void ReplaceWith(Transform t)
		{
			GameObject go = gameObject;
			t.gameObject = go;
			t.parentTransform = parentTransform;
			t.children = children;
			t.localPos = localPos;
			t.localRot = localRot;
			t.localScl = localScl;
			foreach (Transform c in children)
				c.parentTransform = t;
			if (parentTransform != null)
				parentTransform.children[parentTransform.children.IndexOf(this)] = t;
			go.components[go.components.IndexOf(this)] = t;
			go.transformComponent = t;
			destroyed = true;
		}
	}
}
