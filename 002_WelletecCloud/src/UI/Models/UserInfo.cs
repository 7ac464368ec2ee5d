/*
 * Holds a user's profile fields and storage quota figures as a ReactiveUI observable object, so
 * each property setter raises change notifications for bound views. FreeSpace is computed rather
 * than stored, so the setters of the space figures also announce it. Reset clears most values.
 * Update merges an IUserInfo into this instance without overwriting names or contact details
 * already set.
 */
using System;
using ReactiveUI;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models {
	public class UserInfo : ReactiveObject, IUserInfo {
		private string _contactEmail;
		private string _firstName;
		private string _lastName;
		private string _phone;
		private long _personalUsedSpace;
		private long _totalUsedSpace;
		private long _allowedSpace;
		private string _planCode;
		private bool _isBacktrackEnabled;
		private string _nickname;

		/// <summary>
		/// Clamped at zero: with AllowedSpace 100 and TotalUsedSpace 120 the difference is -20, so
		/// 0 is returned. PersonalUsedSpace plays no part in this value.
		/// </summary>
		public long FreeSpace => Math.Max(0, AllowedSpace - TotalUsedSpace);

		public string FirstName {
			get => _firstName;
			set => this.RaiseAndSetIfChanged(ref _firstName, value);
		}

		public string LastName {
			get => _lastName;
			set => this.RaiseAndSetIfChanged(ref _lastName, value);
		}

		public string ContactEmail {
			get => _contactEmail;
			set => this.RaiseAndSetIfChanged(ref _contactEmail, value);
		}
		public string NickName {
			get => _nickname;
			set => this.RaiseAndSetIfChanged(ref _nickname, value);
		}
		public string Phone {
			get => _phone;
			set => this.RaiseAndSetIfChanged(ref _phone, value);
		}

		public string PlanCode {
			get => _planCode;
			set => this.RaiseAndSetIfChanged(ref _planCode, value);
		}

		public long AllowedSpace {
			get => _allowedSpace;
			set {
				// The outer check stops FreeSpace from being announced when the value is
				// unchanged, since RaiseAndSetIfChanged only guards its own notification.
				if (_allowedSpace != value) {
					this.RaiseAndSetIfChanged(ref _allowedSpace, value);
					this.RaisePropertyChanged(nameof(FreeSpace));
				}
			}
		}

		public long PersonalUsedSpace {
			get => _personalUsedSpace;
			set {
				if (_personalUsedSpace != value) {
					this.RaiseAndSetIfChanged(ref _personalUsedSpace, value);
					this.RaisePropertyChanged(nameof(FreeSpace));
				}
			}
		}

		public long TotalUsedSpace {
			get => _totalUsedSpace;
			set {
				if (_totalUsedSpace != value) {
					this.RaiseAndSetIfChanged(ref _totalUsedSpace, value);
					this.RaisePropertyChanged(nameof(FreeSpace));
				}
			}
		}

		public bool IsBacktrackEnabled {
			get => _isBacktrackEnabled;
			set {
				if (_isBacktrackEnabled != value) {
					this.RaiseAndSetIfChanged(ref _isBacktrackEnabled, value);
				}
			}
		}

		/// <summary>
		/// NickName and IsBacktrackEnabled are left as they are.
		/// </summary>
		public void Reset() {
			FirstName = string.Empty;
			LastName = string.Empty;
			ContactEmail = string.Empty;
			Phone = string.Empty;
			PersonalUsedSpace = 0;
			TotalUsedSpace = 0;
			AllowedSpace = 0;
			PlanCode = string.Empty;
		}

		/// <summary>
		/// Name, email and phone are copied only when they are empty here and non-empty in info, so
		/// local values win. NickName and PlanCode are never touched.
		/// </summary>
		public void Update(IUserInfo info, long currentPlanInfoQuota) {
			if (string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(info.FirstName)) {
				FirstName = info.FirstName;
			}

			if (string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(info.LastName)) {
				LastName = info.LastName;
			}

			if (string.IsNullOrEmpty(ContactEmail) && !string.IsNullOrEmpty(info.ContactEmail)) {
				ContactEmail = info.ContactEmail;
			}

			if (string.IsNullOrEmpty(Phone) && !string.IsNullOrEmpty(info.Phone)) {
				Phone = info.Phone;
			}

			// A negative figure from info leaves the current value in place.
			if (info.TotalUsedSpace >= 0) {
				TotalUsedSpace = info.TotalUsedSpace;
			}

			if (info.PersonalUsedSpace >= 0) {
				PersonalUsedSpace = info.PersonalUsedSpace;
			}

			// Copied every time, unlike the fields above.
			IsBacktrackEnabled = info.IsBacktrackEnabled;
			// A zero or negative quota from info falls back to the plan quota: 0 with
			// currentPlanInfoQuota 5000 gives 5000.
			AllowedSpace = info.AllowedSpace > 0 ? info.AllowedSpace : currentPlanInfoQuota;
		}
	}
}
