using System.Collections.Generic;

namespace Game.Shared.Command
{
	/// <summary>
	/// The response to a GameVerifyPurchase command.
	/// </summary>
	public class ResponseVerifyPurchase : ServerCommandResponse
	{
		/// <summary>
		/// Command code used on the wire to recreate this class; it must stay unique among
		/// commands.
		/// </summary>
		public const int commandCode = 501;
		protected const string SUCCESS_KEY = "success";
		protected const string DELETE_KEY = "delete";
		protected const string MESSAGE_KEY = "message";
		protected const string RECEIPT_KEY = "receipt";
		protected bool success;
		protected bool deleteReceipt;
		protected string message;
		protected string receipt;
		protected List<MailSystem.Mail> mail;

		public ResponseVerifyPurchase(bool success, bool deleteReceipt, string message, string receipt, MailSystem.Mail mail, ServerTime when)
			: base(when)
		{
			this.success = success;
			this.deleteReceipt = deleteReceipt;
			this.message = message;
			this.receipt = receipt;
			// A null mail leaves the list null, and an empty list is never created here.
			if (mail != null)
			{
				this.addMail(mail);
			}
		}

		public ResponseVerifyPurchase()
			: base()
		{
		}

		public override int commandType()
		{
			return ResponseVerifyPurchase.commandCode;
		}

		public override string commandName()
		{
			return "verify_purchase_response";
		}

		/// <summary>
		/// Serialize the command to JSON
		/// </summary>
		public override javax.json.JsonObjectBuilder buildJson()
		{
			javax.json.JsonObjectBuilder objectBuilder = base.buildJson();

			objectBuilder.add(SUCCESS_KEY, this.success);
			objectBuilder.add(DELETE_KEY, this.deleteReceipt);
			objectBuilder.add(MESSAGE_KEY, this.message);
			objectBuilder.add(RECEIPT_KEY, this.receipt);

			// PARSE BUG: Previously we were writing an empty string
			// into this value.  Our parse plugin fails to decode the empty
			// string and thus we need to make sure this object is a JSON
			// object and not a serialized JSON string.  However, we need
			// to support the old format for backwards compatability as
			// well
			if(GameServerState.Instance.getClientVersion() >= 12832)
			{
				if(mail != null)
				{
					javax.json.JsonArrayBuilder mailBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
					for (int i = 0; i < mail.Count; ++i)
					{
						mailBuilder.add(mail[i].toJson());
					}
					// A null list writes no "mail" key for newer clients, while older clients
					// always get one.
					objectBuilder.add("mail", mailBuilder);
				}
			}
			else
			{
				if (mail != null && mail.Count > 0)
				{
					// Older clients get only the first mail; any others are dropped.
					objectBuilder.add("mail", mail[0].toJson().build().toString());
				}
				else
				{
					objectBuilder.add("mail", string.Empty);
				}
			}

			return objectBuilder;
		}

		/// <summary>
		/// Add a piece of mail to the response.  Only for use on the server!
		/// </summary>
		public void addMail(MailSystem.Mail m)
		{
			if (this.mail == null)
			{
				this.mail = new List<MailSystem.Mail>();
			}

			this.mail.Add(m);
		}

		/// <summary>
		/// Determines if the receipt should be deleted from storage
		/// </summary>
		/// <param name="deleteReceipt">True of the receipt should be deleted, false otherwise</param>
		public void setDelete(bool deleteReceipt)
		{
			this.deleteReceipt = deleteReceipt;
		}

		/// <summary>
		/// Get if the verification was successful
		/// </summary>
		/// <returns>True if the receipt was valid, false otherwise.</returns>
		public bool getSuccess()
		{
			return this.success;
		}

		/// <summary>
		/// Set if the verification was successful
		/// </summary>
		/// <param name="success">true if the verification was successful, false otherwise</param>
		public void setSuccess(bool success)
		{
			this.success = success;
		}

		/// <summary>
		/// Deserialize the command from JSON
		/// </summary>
		public override void fromJson(javax.json.JsonObject json)
		{
			base.fromJson(json);

			// success, message and receipt are required keys; delete is optional and defaults to
			// false.
			this.success = json.getBoolean(SUCCESS_KEY);
			if (json.containsKey(DELETE_KEY))
			{
				this.deleteReceipt = json.getBoolean(DELETE_KEY);
			}

			this.message = json.getString(MESSAGE_KEY);
			this.receipt = json.getString(RECEIPT_KEY);
			if (json.containsKey("mail"))
			{
				try
				{
					// The array is read first; getJsonArray fails on the legacy string form, and
					// the catch then parses that form.
					javax.json.JsonArray mailArray = json.getJsonArray("mail");
					for (int i = 0; i < mailArray.size(); ++i)
					{
						MailSystem.Mail m = new MailSystem.Mail(1, mailArray.getJsonObject(i));
						this.addMail(m);
					}
				}
				catch (System.Exception)
				{
					// pre bug fix 12832
					string mailLegacy = json.getString("mail");
					// An empty legacy string means there is no mail.
					if (mailLegacy == null || mailLegacy.CompareTo(string.Empty) == 0)
					{
						this.mail = null;
					}
					else
					{
						MailSystem.Mail m = new MailSystem.Mail(1, javax.json.JsonReader.createReader(mailLegacy).readObject());
						this.addMail(m);
					}
				}
			}
		}

		/// <summary>
		/// What processing should be done by this command before
		/// it is sent back to the server. This method is
		/// called only in the event of a successful valid command.
		/// </summary>
		/// <param name="player">the player running the command.</param>
		/// <param name="additionalMetricsData">metricsData object to be updated with relevant metrics</param>
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			// Nothing goes to the piggy bank when there is no mail.
			if (this.mail == null || mail.Count < 1)
			{
				return;
			}

			// totalSellPrice is not reset between mails, and addPiggybank runs once per mail with
			// the running total. With two mails worth 10 and 5, it adds 10 and then 15.
			int totalSellPrice = 0;
			for(int i = 0; i < this.mail.Count; i++)
			{
				MailSystem.Mail m = this.mail[i];
				// Only mail with attachments still uncollected adds to the total.
				if (!m.allAttachmentsCollected())
				{
					foreach (System.Collections.Generic.KeyValuePair<string, MailSystem.Attachment> attach in m.attachments)
					{
						MailSystem.Attachment a = attach.Value;
						EntityStatic ie = GameServerState.Instance.getStaticData().getItemByID(a.dbId);
						totalSellPrice += ie.sellPrice(a.amount);
					}
				}

				player.addPiggybank(PlayerStateStaticBase.CommandXPEnum.VERIFY_PURCHASE, totalSellPrice);
			}
		}
	}
}
