using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Models;
using ui.screens;
using UnityEngine;

namespace view.store
{
    public class SpecialOfferStoreItem : MonoBehaviour
    {
        public List<SpecialOfferDynamicTemplate> offerTemplates = new List<SpecialOfferDynamicTemplate>();

        public void Init(List<SpecialOfferData> offers, Action<SpecialOfferDynamicTemplate> onClick)
        {
            var template = GetComponentInChildren<SpecialOfferDynamicTemplate>(true);
            foreach (var old in offerTemplates)
            {
                if (old != template)
                {
                    Destroy(old.gameObject);
                }
            }
            offerTemplates.Clear();

            for (int i = 0; i < offers.Count; i++)
            {
                var item = i == 0 ? template : Instantiate(template, template.transform.parent);
                item.gameObject.SetActive(true);
                item.Set(offers[i]);
                item.onClick.RemoveAllListeners();
                item.onClick.AddListener(() => onClick(item));
                if (offers[i].purchased)
                {
                    item.SetPurchasedState();
                }
                offerTemplates.Add(item);
            }
        }

        public string Hash()
        {
            return string.Join(",", offerTemplates.Select(t => t.offer.offerId));
        }

        public void ToggleAllBuyButtonState(bool interactable)
        {
            foreach (var item in offerTemplates)
            {
                item.ToggleBuyButton(interactable);
            }
        }
    }
}
