/*
 * Manages user accounts. It looks users up, lists, counts, updates and soft-deletes them through
 * the unit of work, and signs users in by three routes. An encrypted OAuth payload finds or
 * creates a user by address. Email and password login makes two calls to an external OTP server,
 * first getting a code and then checking it. Email sign-up mails a short-lived JWT, which
 * SetPassword later validates. Every write is followed by _uow.Complete() before the method
 * returns. Mails are handed to the mailing service as scheduled mail requests rather than sent
 * here. Failures are thrown as exceptions whose message is a short code such as USER_NOT_FOUND.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

namespace Com.Brimedor.Services.Impls
{
	public class UserService : IUserService
	{
		private readonly UnitOfWork _uow;
		private readonly AppSettings _appSettings;
		private readonly IMailingService _mailingService;
		private readonly IWebHostEnvironment _env;

		public UserService(UnitOfWork uow, IOptions<AppSettings> appSettings, IWebHostEnvironment env, IMailingService mailingService)
		{
			_uow = uow;
			// Secret32Key from these settings serves two purposes: it decrypts the OAuth payload,
			// and it both signs and validates JWTs, so changing it invalidates tokens already
			// issued.
			_appSettings = appSettings.Value;
			this._env = env;
			this._mailingService = mailingService;
		}

		/// <summary>
		/// Looks the user up by address with no check on who is asking; a missing user becomes
		/// USER_NOT_FOUND.
		/// </summary>
		public async Task<UserDto> GetUserById(string address)
		{
			try
			{
				var user = await _uow.UserRepository.GetUserByAddress(address);
				if (user == null) throw new Exception("USER_NOT_FOUND");

				return UserAssembler.ToUserDto(user);
			}
			catch
			{
				throw;
			}
		}

		public async Task<UserDto> GetUserByAddress(UserIdentity usr, string address)
		{
			try
			{
				User user = await _uow.UserRepository.GetUserByAddress(address);
				// A SUPERADMIN may read any user, while anyone else may read only the record whose
				// address equals their own UserId. A refused read throws the same USER_NOT_FOUND
				// as a missing user, so the caller cannot tell the two apart.
				if (user == null || (!usr.Role.Equals(Role.SUPERADMIN) && !usr.UserId.Equals(address))) throw new Exception("USER_NOT_FOUND");

				return UserAssembler.ToUserDto(user);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Decrypts the request into an OAuthRequest; a null payload or address throws
		/// ADDRESS_MISSING. An unknown address creates the user and queues a welcome mail to the
		/// email from the payload, while a known address skips both steps. Either way the result
		/// carries a fresh three-day JWT.
		/// </summary>
		public async Task<UserConnected> GetOrCreateUserByAddress(EncryptedData request)
		{
			try
			{
				var payload = EncryptionHelper.Decrypt<OAuthRequest>(request, _appSettings.Secret32Key);
				if (payload == null || payload.Address == null) throw new Exception("ADDRESS_MISSING");

				var user = await _uow.UserRepository.GetUserByAddress(payload.Address);
				if (user == null)
				{
					user = await CreateUserByAddress(payload);

					var mailContent = _mailingService.CreateNewUserMailContent(user);
					await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
					{
						Subject = mailContent.Subject,
						Content = mailContent.Content,
						EmailSender = _appSettings.MailSettings.EmailNoReply,
						EmailReceivers = user.Email
					});
				}

				var dto = UserAssembler.ToUserConnectedDto(user);
				// dto is passed by ref because GenerateJWTToken writes AccessToken and
				// TokenExpiration onto it.
				GenerateJWTToken(ref dto);
				return dto;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The address becomes the UserId, and only the address equal to AdminAddressId gets
		/// SUPERADMIN. A profile image URL is fetched into the web root under a random GUID name
		/// ending in .png, and only that file name is stored as Avatar. The user is inserted and
		/// saved before returning, so the caller can build a token from a persisted row.
		/// </summary>
		private async Task<User> CreateUserByAddress(OAuthRequest request)
		{
			try
			{
				var user = new User
				{
					UserId = request.Address,
					Email = request.Email,
					Lastname = request.Name,
					Role = request.Address.Equals(_appSettings.AdminAddressId) ? Role.SUPERADMIN : Role.USER
				};
				if (request.ProfileImage != null)
				{
					var filename = Guid.NewGuid().ToString() + ".png";
					await FileManager.ConvertUrlFileTByteAsync(request.ProfileImage, _env.WebRootPath, filename);
					user.Avatar = filename;
				}

				await _uow.UserRepository.InsertAsync(user);
				_uow.Complete();

				return user;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Puts three claims in the token: address, email, and the role as its integer value. For
		/// example, the role string is parsed back to Role, cast to int and written as text.
		/// Enum.Parse throws if user.Role is not a Role name. Expiry defaults to three days from
		/// now in UTC, and CreateUserByMail overrides it with ten minutes. The token is signed with
		/// HMAC-SHA256 over the ASCII bytes of Secret32Key, which GetPrincipalFromToken must match.
		/// </summary>
		private void GenerateJWTToken(ref UserConnected user, DateTime? expiration = null)
		{
			try
			{
				var tokenHandler = new JwtSecurityTokenHandler();
				var key = Encoding.ASCII.GetBytes(_appSettings.Secret32Key);
				var tokenDescriptor = new SecurityTokenDescriptor
				{
					Subject = new ClaimsIdentity(new List<Claim>
					{
						new Claim("address", user.UserId),
						new Claim(ClaimTypes.Email, user.Email),
						new Claim(ClaimTypes.Role, ((int)(Role)Enum.Parse(typeof(Role), user.Role)).ToString()),
					}),
					Expires = expiration.HasValue ? expiration : DateTime.UtcNow.AddDays(3),
					SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
				};
				var token = tokenHandler.CreateToken(tokenDescriptor);

				var tokenString = tokenHandler.WriteToken(token);
				user.AccessToken = tokenString;
				// TokenExpiration is taken from the written token's ValidTo, so it matches the
				// expiry actually encoded in the token.
				user.TokenExpiration = token.ValidTo;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Checks the signature against Secret32Key but not the issuer or audience. SetPassword
		/// reads the email claim from the returned principal.
		/// </summary>
		private ClaimsPrincipal GetPrincipalFromToken(string token)
		{
			try
			{
				var tokenHandler = new JwtSecurityTokenHandler();
				var key = Encoding.ASCII.GetBytes(_appSettings.Secret32Key);
				var tokenValidationParameters = new TokenValidationParameters
				{
					ValidateIssuerSigningKey = true,
					IssuerSigningKey = new SymmetricSecurityKey(key),
					ValidateIssuer = false,
					ValidateAudience = false,
					ClockSkew = TimeSpan.Zero // by default 5 minutes

				};
				var principal = tokenHandler.ValidateToken(token, tokenValidationParameters, out var validatedToken);
				if (validatedToken.ValidTo < DateTime.UtcNow)
				{
					throw new Exception("EXPIRED_LINK");
				}

				return principal;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Paging and filtering are left to the repository through the request; the page is only
		/// mapped to DTOs here.
		/// </summary>
		public async Task<PaginationResult<UserDto>> GetAll(ListUserRequest request)
		{
			var users = await _uow.UserRepository.GetAllAsync(request);
			return UserAssembler.ToUserDto(users);
		}

		/// <summary>
		/// Soft delete: the row stays and only DeletedAt is set. The repository's Update result is
		/// returned.
		/// </summary>
		public async Task<bool> DeleteUser(string userId)
		{
			try
			{
				var entity = await _uow.UserRepository.FindByConditionAsync(u => u.UserId.Equals(userId));
				if (entity == null) throw new Exception("USER_NOT_FOUND");
				entity.DeletedAt = DateTime.UtcNow;

				var deleted = _uow.UserRepository.Update(entity);
				_uow.Complete();

				return deleted;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Copies every profile field from the request, so a null field in the request clears the
		/// stored value.
		/// </summary>
		public async Task<bool> UpdateUser(UserIdentity user, string address, UpdateUserRequest request)
		{
			try
			{
				var entity = await _uow.UserRepository.GetUserByAddress(address);
				if (entity == null) throw new Exception("USER_NOT_FOUND");

				entity.Firstname = request.Firstname;
				entity.Lastname = request.Lastname;
				entity.Title = request.Title;
				entity.Biography = request.Biography;
				entity.Bibliography = request.Bibliography;
				entity.TrainingSchool = request.TrainingSchool;
				entity.Organisation = request.Organisation;
				entity.PhoneNumber = request.PhoneNumber;
				entity.Email = request.Email;
				entity.City = request.City;
				entity.Country = request.Country;
				entity.Department = request.Department;
				entity.UpdatedAt = DateTime.UtcNow;

				// Existing bibliography documents are removed before new ones are added, so a
				// request with no sources leaves the user with none. Each new source is stored as
				// a BIBLIOGRAPH document.
				_uow.DocumentRepository.DeleteRange(entity.BibliographySources);
				if (request.BibliographySources != null && request.BibliographySources.Any())
				{
					await _uow.DocumentRepository.InsertRangeAsync(request.BibliographySources.Select(b => new Document
					{
						UserId = entity.UserId,
						Name = b.Name,
						SourceUrl = b.SourceUrl,
						Type = DocumentType.BIBLIOGRAPH
					}).ToList());
				}

				// Only a SUPERADMIN caller changes the role, parsed from its name; the password
				// changes only when one is sent, and is stored hashed.
				if (user.Role.Equals(Role.SUPERADMIN)) entity.Role = (Role)Enum.Parse(typeof(Role), request.Role);
				if (request.Password != null) entity.Password = Utils.Hash(request.Password);

                // The new avatar is uploaded under a fresh GUID name with the parsed extension
                // before the old file, named by the previous Avatar value, is deleted from the web
                // root.
                if (request.AvatarBase64 != null)
                {
	                var file = FileManager.Serialize(request.AvatarBase64);
	                if (file != null && file.Base64 != null)
	                {
		                var oldAvatar = entity.Avatar;
		                var filename = Guid.NewGuid().ToString() + '.' + file.Extension;
		                await FileManager.Upload(file.Base64, _env.WebRootPath, filename);
		                entity.Avatar = filename;

		                // Delete old avatar
		                FileManager.Delete(_env.WebRootPath + "/" + oldAvatar);
	                }
                }

				var result = _uow.UserRepository.Update(entity);
				_uow.Complete();

				return result;
			}
			catch (Exception ex)
			{
				// A clash on the database index named IX_Users_Email shows up in the inner
				// exception message and is rethrown as EMAIL_ALREADY_USED; anything else is
				// rethrown unchanged.
				if (ex.InnerException != null && ex.InnerException.Message.Contains("IX_Users_Email")) throw new Exception("EMAIL_ALREADY_USED");
				throw;
			}
		}

		/// <summary>
		/// A missing email and a wrong password both give WRONG_CREDENTIAL; the hashes are compared
		/// ordinally.
		/// </summary>
		public async Task<UserConnected> LoginByMailAndPassword(LoginRequest request)
		{
			try
			{
				var user = await _uow.UserRepository.FindByConditionAsync(u => u.Email == request.Email);
				var hashedPswd = Utils.Hash(request.Password);
				if (user == null || !hashedPswd.Equals(user.Password, StringComparison.Ordinal)) throw new Exception("WRONG_CREDENTIAL");
				// The current Unix time in milliseconds is the seed for both the get and the check
				// request, together with the same email as User_id. The existing-email guard is
				// turned off because this user is already registered.
				long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				var otpRequest = new MpcOtpRequest()
				{
					Seed = timestamp,
					User_id = request.Email
				};

				var otp = await GetOtpAsync(otpRequest, true);
				if (otp == null) throw new Exception("GET_OTP_FAILED");
				var otpChecking = new MpcOtpChecking()
				{
					Seed = timestamp,
					Otp = otp,
					User_id = request.Email
				};
				// The check response supplies HashedUserId and PublicKey, which are copied onto
				// the DTO before the token is made.
				var check = await CheckOtp(otpChecking);
				if (check == null) throw new Exception("VERIF_OTP_FAILED");
				var dto = UserAssembler.ToUserConnectedDto(user);
				dto.HashedUserId = check.HashedUserId;
				dto.PublicKey = check.PublicKey;
				GenerateJWTToken(ref dto);
				return dto;
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// An email that already has a password throws ACCOUNT_ALREADY_EXIST. A user found without
		/// a password is reused, so the sign-up mail can be sent again. Otherwise a new USER with a
		/// GUID id is inserted.
		/// </summary>
		public async Task<UserConnected> CreateUserByMail(string mail)
		{
			try
			{
				var userExist = await _uow.UserRepository.FindByConditionAsync(u => u.Email == mail);
				if (userExist != null && !string.IsNullOrEmpty(userExist.Password)) throw new Exception("ACCOUNT_ALREADY_EXIST");
				User? user;

				if (userExist != null) user = userExist;
				else
				{
					user = new User
					{
						UserId = Guid.NewGuid().ToString(),
						Email = mail,
						Role = Role.USER,
						CreatedAt = DateTime.UtcNow
					};

					user = await _uow.UserRepository.InsertAsync(user);
					_uow.Complete();
				}

				if (user != null)
				{
					var dto = UserAssembler.ToUserConnectedDto(user);
					// The sign-up token lasts ten minutes and is mailed with USER_SIGN_UP content;
					// SetPassword later accepts it.
					GenerateJWTToken(ref dto, DateTime.UtcNow.AddMinutes(10));

					var mailContent = _mailingService.CreateMailContent(dto, NotificationType.USER_SIGN_UP, true);
					await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
					{
						Subject = mailContent.Subject,
						Content = mailContent.Content,
						NameSender = _appSettings.MailSettings.DisplayName,
						EmailSender = _appSettings.MailSettings.EmailNoReply,
						EmailReceivers = dto.Email
					});

					return dto;
				}

				throw new Exception("SOMETHING_GOT_WRONG");
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// The email claim in the validated token decides which user gets the new hashed password.
		/// The caller receives a fresh three-day token and is signed in straight away.
		/// </summary>
		public async Task<UserConnected> SetPassword(SetPasswordRequest request)
		{
			try
			{
				if (request.Token == null) throw new Exception("INVALID_TOKEN");

				ClaimsPrincipal claimsPrincipal = GetPrincipalFromToken(request.Token);
				string mail = claimsPrincipal.FindFirst(ClaimTypes.Email)?.Value;

				var entity = await _uow.UserRepository.FindByConditionAsync(u => u.Email == mail);
				if (entity == null) throw new Exception("USER_NOT_FOUND");

				entity.Password = Utils.Hash(request.Password);
				entity.UpdatedAt = DateTime.UtcNow;

				var result = _uow.UserRepository.Update(entity);
				_uow.Complete();

				UserConnected dto = UserAssembler.ToUserConnectedDto(entity);
				GenerateJWTToken(ref dto);

				return dto;
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Throws EMAIL_ALREADY_USED when User_id is already a registered email. The mail is queued
		/// whether or not a code came back, and the return value only reports whether one did.
		/// </summary>
		public async Task<bool> GetOtpByMailAsync(MpcOtpRequest request)
		{
			try
			{
				string otp = await GetOtpAsync(request, false);
				// send mail
				var mailContent = _mailingService.CreateOtpContent(otp);
				await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
				{
					Subject = mailContent.Subject,
					Content = mailContent.Content,
					EmailSender = _appSettings.MailSettings.EmailNoReply,
					EmailReceivers = request.User_id
				});

				return otp != null;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// POSTs the request as JSON to OtpServerUrl plus /v1/login_otp. A non-success status is
		/// printed and returns null, which LoginByMailAndPassword turns into VERIF_OTP_FAILED.
		/// </summary>
		public async Task<McpOtpCheckingResponse?> CheckOtp(MpcOtpChecking request)
		{
			using var httpClient = new HttpClient();
			try
			{
				var jsonRequest = JsonConvert.SerializeObject(request);
				var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

				var response = await httpClient.PostAsync(_appSettings.OtpServerUrl + "/v1/login_otp", content);
				if (!response.IsSuccessStatusCode)
				{
					Console.WriteLine(response);
					return null;
				}

				var jsonResponse = await response.Content.ReadAsStringAsync();
				McpOtpCheckingResponse? data = JsonConvert.DeserializeObject<McpOtpCheckingResponse>(jsonResponse);

				return data;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<bool> UpdateUserStep(string id, int step)
		{
			try
			{
				// Stores the given step number as is.
				var entity = await _uow.UserRepository.GetUserByAddress(id);
				if (entity == null) throw new Exception("USER_NOT_FOUND");

				entity.Step = step;
				entity.UpdatedAt = DateTime.UtcNow;

				var result = _uow.UserRepository.Update(entity);
				_uow.Complete();

				return result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<bool> ToggleVoting(string id)
		{
			var entity = await _uow.UserRepository.GetUserByAddress(id);
			if (entity == null) throw new Exception("USER_NOT_FOUND");

			// Flips the flag, so two calls restore the original value.
			entity.VoteEnabled = !entity.VoteEnabled;
			entity.UpdatedAt = DateTime.UtcNow;

			var ok = _uow.UserRepository.Update(entity);
			_uow.Complete();

			return ok;
		}
		/// <summary>
		/// With allowExistingEmail false, User_id is treated as an email and must not belong to any
		/// user. A non-success status is only printed: the body is still deserialized, and the
		/// result is null whenever it has no Otp.
		/// </summary>
		private async Task<string?> GetOtpAsync(MpcOtpRequest request, bool allowExistingEmail = false)
		{
			using var httpClient = new HttpClient();
			try
			{
				if (!allowExistingEmail)
				{
					var us = await _uow.UserRepository.FindByConditionAsync(u => u.Email.Equals(request.User_id));
					if (us != null) throw new UnauthorizedAccessException("EMAIL_ALREADY_USED");

				}
				var jsonRequest = JsonConvert.SerializeObject(request);
				var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

				var response = await httpClient.PostAsync(_appSettings.OtpServerUrl + "/v1/get_otp", content);
				if (!response.IsSuccessStatusCode)
				{
					Console.WriteLine(response);
				}

				var jsonResponse = await response.Content.ReadAsStringAsync();
				McpOtpResponse data = JsonConvert.DeserializeObject<McpOtpResponse>(jsonResponse);
				return data?.Otp;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// An unknown email throws USER_NOT_FOUND. The token is 32 random characters from Utils and
		/// expires after ResetPasswordDurationToken minutes.
		/// </summary>
		public async Task<bool> RequestForResetPassword(string mail)
		{
			try
			{
				var userExist = await _uow.UserRepository.FindByConditionAsync(u => u.Email == mail);
				if (userExist == null) throw new Exception("USER_NOT_FOUND");

				var token = new PasswordResetToken
				{
					UserId = userExist.UserId,
					Token = Utils.GenerateRandomToken(32),
					ExpirationDateTime = DateTime.UtcNow.AddMinutes(_appSettings.ResetPasswordDurationToken)
				};
				token = await _uow.PasswordResetTokenRepository.InsertAsync(token);
				_uow.Complete();

				// A positive Id after saving shows the row was stored; only then is the reset mail
				// queued and true returned.
				if (token.Id > 0)
				{
					var mailContent = _mailingService.CreateMailContent(token, NotificationType.USER_RESET_PASSWORD, true);
					await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
					{
						Subject = mailContent.Subject,
						Content = mailContent.Content,
						NameSender = _appSettings.MailSettings.DisplayName,
						EmailSender = _appSettings.MailSettings.EmailNoReply,
						EmailReceivers = mail
					});

					return true;
				}

				return false;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// A token that is missing, expired or already used all give the same INVALID_TOKEN.
		/// </summary>
		public async Task<bool> ResetPassword(SetPasswordRequest request)
		{
			try
			{
				if (request.Token == null) throw new Exception("INVALID_TOKEN");

				var token = await _uow.PasswordResetTokenRepository.FindByConditionAsync(u => u.Token == request.Token);
				if (token == null || token.ExpirationDateTime < DateTime.UtcNow || token.IsUsed) throw new Exception("INVALID_TOKEN");

				var entity = await _uow.UserRepository.FindByConditionAsync(u => u.UserId == token.UserId);
				if (entity == null) throw new Exception("USER_NOT_FOUND");

				entity.Password = Utils.Hash(request.Password);
				entity.UpdatedAt = DateTime.UtcNow;

				var result = _uow.UserRepository.Update(entity);

				// The token is marked used only when the password update succeeds, and one
				// Complete saves both changes. This makes each token usable once.
				if (result)
				{
					token.IsUsed = true;
					_uow.PasswordResetTokenRepository.Update(token);
				}

				_uow.Complete();

				return result;
			}
			catch
			{
				throw;
			}
		}

		public async Task<int> CountUsers(CountRequest request)
		{
			// request.Role must be a Role name, or Enum.Parse throws.
			return await _uow.UserRepository.CountAsync(u => u.Role.Equals((Role)Enum.Parse(typeof(Role), request.Role)));
		}


		public async Task<bool> DeleteMyAccount(UserIdentity user)
		{
			var us = await _uow.UserRepository.GetUserByAddress(user.UserId);
			// Besides the soft delete, the email is cleared, so later lookups by email, such as in
			// CreateUserByMail, no longer find this row.
			us.Email = null;
			us.DeletedAt = DateTime.UtcNow;

			var ok = _uow.UserRepository.Update(us);
			_uow.Complete();
			return ok;
		}
	}
}
