/*
 * Turns a promotion record into a dialog model with a title, body, accept and decline labels, an
 * optional URL and a flag for keeping the offer. The constructor chooses labels and the URL
 * according to the promotion type, and marks unknown types invalid. Accept is enabled only when
 * the model is valid and has an absolute URL. Running it opens that URL and clears PreserveOffer.
 */
using System;
using System.Windows.Input;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Renrimex.RAMDisk.Interfaces.ViewModels;

namespace Renrimex.RAMDisk
{
	internal class PromotionViewModel : ViewModelBase<PromotionViewModel>, IPromotionViewModel
	{
		private readonly IApplicationServices _applicationServices;
		private string _title;
		private string _body;
		private string _acceptLabel;
		private string _declineLabel;
		private Uri _url;
		private bool _preserveOffer;

		public PromotionViewModel(IApplicationServices applicationServices, IPromotion promotion)
		{
			_applicationServices = applicationServices;
			Logger = ApplicationServices.LogManager.GetLogger(GetType());

			// These are the defaults; the type-specific branches below may override one of them.
			AcceptLabel = "Accept";
			DeclineLabel = "No Thanks";

			switch (promotion.PromotionType)
			{
				case PromotionType.Message:
					Logger.Info("Message \"{0}\" : {1}", promotion.Title, promotion.Body);

					// A message has no URL, so Accept stays disabled and the only usable button is
					// the one labelled OK.
					DeclineLabel = "OK";
					PreserveOffer = false;

					break;
				case PromotionType.Offer:
					Logger.Info("Offer \"{0}\" : {1} @ {2}", promotion.Title, promotion.Body, promotion.Url);

					Url = promotion.Url;
					PreserveOffer = true;

					break;
				case PromotionType.Promo:
					Logger.Info("Promo \"{0}\" : {1} @ {2}", promotion.Title, promotion.Body, promotion.Url);

					Url = promotion.Url;
					PreserveOffer = true;

					break;
				// BuyNow is logged at Debug level, unlike the Info level of the other types, and
				// does not keep the offer after it is shown.
				case PromotionType.BuyNow:
					Logger.Debug("BuyNow \"{0}\" : {1} @ {2}", promotion.Title, promotion.Body, promotion.Url);

					AcceptLabel = "Buy Now";
					Url = promotion.Url;
					PreserveOffer = false;

					break;
				default:
					Logger.Warn("Got unknown promotion {0}", promotion.PromotionType);
					// The early return leaves Title, Body and Url unset, and IsValid false, so
					// Accept can never run.
					IsValid = false;
					return;
			}

			Title = promotion.Title;
			Body = promotion.Body;
			// IsValid is set last, after the labels and URL have been assigned.
			IsValid = true;
		}

		private IApplicationServices ApplicationServices
		{
			get { return _applicationServices; }
		}

		public bool IsValid { get; private set; }

		private Uri Url
		{
			get { return _url; }
			set
			{
				if (value == _url)
				{
					return;
				}

				_url = value;
				OnPropertyChanged(() => Url);
			}
		}

		[DependsOn("Url")]
		private bool AcceptCanExecute
		{
			// Relative URIs are rejected, so an Offer or Promo whose URL is missing or relative
			// shows a disabled Accept.
			get { return IsValid && Url != null && Url.IsAbsoluteUri; }
		}

		#region Implementation of IPromotionViewModel

		public string Title
		{
			get { return _title; }
			private set
			{
				if (value == _title)
				{
					return;
				}

				_title = value;
				OnPropertyChanged(() => Title);
			}
		}

		public string Body
		{
			get { return _body; }
			private set
			{
				if (value == _body)
				{
					return;
				}

				_body = value;
				OnPropertyChanged(() => Body);
			}
		}

		public string AcceptLabel
		{
			get { return _acceptLabel; }
			private set
			{
				if (value == _acceptLabel)
				{
					return;
				}

				_acceptLabel = value;
				OnPropertyChanged(() => AcceptLabel);
			}
		}

		public string DeclineLabel
		{
			get { return _declineLabel; }
			private set
			{
				if (value == _declineLabel)
				{
					return;
				}

				_declineLabel = value;
				OnPropertyChanged(() => DeclineLabel);
			}
		}

		public ICommand Accept
		{
			get
			{
				return CommandFor(s => Accept, c =>
					c.CanExecute(() => AcceptCanExecute).WithAction(AcceptExecute));
			}
		}

		public bool PreserveOffer
		{
			get { return _preserveOffer; }
			private set
			{
				if (value.Equals(_preserveOffer))
				{
					return;
				}

				_preserveOffer = value;
				OnPropertyChanged(() => PreserveOffer);
			}
		}

		private void AcceptExecute()
		{
			// The guard is checked again here because the action can run without the command's
			// CanExecute being checked first.
			if (!AcceptCanExecute)
			{
				return;
			}

			Logger.Info("Offer accepted, opening {0}", Url);
			ApplicationServices.OpenWebpage(Url);

			// Cleared after the page has been opened, so an accepted offer no longer asks to be
			// kept.
			PreserveOffer = false;
		}

		#endregion
	}
}
